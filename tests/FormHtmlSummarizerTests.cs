/*
 * Renders forms built with the Forms helpers through the HTML summarizer and checks fragments of
 * the markup. Each test starts a fresh session and adds pages. Settings saves the default global
 * settings for that session's business unit and reads them back, and the test then renders the
 * screen or print summary. Several tests render twice on the same settings object, changing one or
 * two properties in between, to show what each setting changes. The last test checks that the
 * settings class reads back values saved under its own global setting identity.
 */
using Intelledox.Controller;
using Intelledox.Model;
using Intelledox.QAWizard;
using System;
using System.IO;
using Xunit;
using static InfinitiFormSummaryExtension.FormHtmlSummarizer;
using static InfinitiFormSummaryExtension.Tests.Forms;

namespace InfinitiFormSummaryExtension.Tests
{
    public class FormHtmlSummarizerTests
    {
        [Fact]
        public void PagesFollowMarkersVisitsLinksAndValidation()
        {
            // The six pages sit at positions 0 to 5. The last visited index of 3 makes "Invalid"
            // the furthest visited page, so "Unvisited" (4) and "Hidden" (5) lie past it.
            var session = Session();
            session.AddPage("Shown", Ask("A", "a"));
            session.AddPage("Forced", Ask("B", "b", "B#summary-page-include")).IsVisible = false;
            // The exclude marker leaves out a page that is otherwise visible and visited.
            session.AddPage("Dropped", Ask("C", "c", "C#summary-page-exclude"));
            // An invalid page is expected to get the panel-danger class. Its id "summary-page-3"
            // is its zero-based position in Pages.
            session.AddPage("Invalid", Ask("D", "d")).IsValid = false;
            session.AddPage("Unvisited", Ask("E", "e"));
            session.AddPage("Hidden", Ask("F", "f")).IsVisible = false;
            session.MaximumVisitedPageIndex = 3;
            var settings = Settings(session);

            var html = new FormHtmlSummarizer(session, settings).GenerateSummary();
            Assert.Contains("<h3>Shown</h3><a href=\"?page=0\">", html);
            Assert.Contains("<h3>Forced</h3></div>", html);
            Assert.DoesNotContain("Dropped", html);
            Assert.DoesNotContain("Hidden", html);
            // With the saved defaults, a page past the furthest visited index still appears.
            Assert.Contains("Unvisited", html);
            Assert.Contains("<div class=\"panel panel-danger\" id=\"summary-page-3\">", html);

            // The same settings object is changed and passed to a new summarizer. Turning on both
            // flags removes the unvisited page and all danger styling.
            settings.VisitedPagesOnly = true;
            settings.DisableValidationCheck = true;
            html = new FormHtmlSummarizer(session, settings).GenerateSummary();
            Assert.DoesNotContain("Unvisited", html);
            Assert.DoesNotContain("danger", html);
        }

        [Fact]
        public void CollapsibleMarkerFlipsTheSettingForItsPage()
        {
            var session = Session();
            session.AddPage("Plain", Ask("A", "a"));
            // Page 1 has one collapsible marker and one notcollapsible marker, on different
            // questions. In both renders its panel takes the opposite form from the global
            // CollapsiblePages setting: details when the setting is off, div when it is on.
            session.AddPage("Flipped", Ask("B", "b", "B#summary-page-collapsible"), Ask("C", "c", "C#summary-page-notcollapsible"));
            var settings = Settings(session);

            var html = new FormHtmlSummarizer(session, settings).GenerateSummary();
            Assert.Contains("<div class=\"panel panel-default\" id=\"summary-page-0\">", html);
            Assert.Contains("<details class=\"panel panel-default\" id=\"summary-page-1\">", html);

            settings.CollapsiblePages = true;
            html = new FormHtmlSummarizer(session, settings).GenerateSummary();
            Assert.Contains("<details class=\"panel panel-default\" id=\"summary-page-0\">", html);
            Assert.Contains("<div class=\"panel panel-default\" id=\"summary-page-1\">", html);
        }

        [Fact]
        public void AnswersRenderByKindOfQuestion()
        {
            var session = Session();
            // An invisible question is left out of the summary completely, including its text.
            var hidden = Ask("Hidden", "h");
            hidden.IsVisible = false;
            var sizes = new Answer { AnswerModel = { Name = "Size#summary-imagesize", ImageSettings = new ImageSettings { UnitOfMeasure = UnitsOfMeasure.Pixel, MaxWidth = 100, MaxHeight = 80 } } };
            var printSize = new Answer { AnswerModel = { Name = "Size#summary-imagesize-print", ImageSettings = new ImageSettings { UnitOfMeasure = UnitsOfMeasure.Pixel, MaxWidth = 300 } } };
            session.AddPage("Answers", hidden,
                Ask("Note", "<b>&</b>"),
                Ask("Empty", QuestionType.QuestionTypeEnum.Text, Said("")),
                Ask("Pin", QuestionType.QuestionTypeEnum.Password, Said("1234")),
                Ask("Colour", QuestionType.QuestionTypeEnum.MultipleChoice,
                    new Answer { AnswerModel = { Name = "Red" }, Value = "Red", IsSelected = true }, new Answer { AnswerModel = { Name = "Blue" }, Value = "Blue" }),
                Ask("Photo", QuestionType.QuestionTypeEnum.Image, new Answer { AnswerModel = { Name = "Photo" }, Value = "me.png", ImageBinary = Convert.FromBase64String(Png) }, sizes, printSize),
                Ask("Signature", QuestionType.QuestionTypeEnum.Signature, Said(Png)));
            var settings = Settings(session);
            // With password text hidden, the 4-character value is expected as eight asterisks, so
            // the mask does not reveal the length.
            settings.ShowPasswordText = false;

            var html = new FormHtmlSummarizer(session, settings).GenerateSummary();
            Assert.DoesNotContain("Hidden", html);
            Assert.Contains("<td>&lt;b&gt;&amp;&lt;/b&gt;</td>", html);
            Assert.Contains("<tr><th>Empty</th><td><em>No answer</em></td></tr>", html);
            Assert.Contains("<td>********</td>", html);
            Assert.Contains("<td><span class=\"choices\"><span class=\"selected\">&#9745;&nbsp;Red</span></span></td>", html);
            Assert.Contains("<img alt=\"me.png\" src=\"data:image/png;base64," + Png + "\" style=\"max-width:100px;max-height:80px\" />", html);
            Assert.Contains("<img alt=\"Signature\" src=\"data:image/png;base64," + Png + "\" style=\"max-width:250px;max-height:150px\" />", html);

            settings.ShowPasswordText = true;
            // IncludeAllChoices adds the unselected choices, each with its own checkbox entity,
            // joined by ", " after the selected one.
            settings.IncludeAllChoices = true;
            html = new FormHtmlSummarizer(session, settings).GenerateSummary(SummaryType.Print);
            Assert.Contains("<td>1234</td>", html);
            Assert.Contains("&#9745;&nbsp;Red</span>, <span class=\"unselected\">&#9744;&nbsp;Blue</span>", html);
            Assert.Contains("style=\"max-width:300px;max-height:80px\"", html);
        }

        [Fact]
        public void RepeatingSectionsAndCommentsRender()
        {
            var session = Session();
            var section = new RepeatingSection();
            // Both rows ask the same two questions. The expected table takes one header row of
            // question texts and then one row per section row, wrapping each answer in a span. The
            // empty Age becomes "No answer".
            section.Rows.Add(new RepeatingSectionRow { Children = { Ask("Child", "Tom"), Ask("Age", "7") } });
            section.Rows.Add(new RepeatingSectionRow { Children = { Ask("Child", "Sue"), Ask("Age", "") } });
            var named = Ask("Name", "Ann");
            // The comment is expected to appear only once IncludeComments is on. It is
            // HTML-encoded, listed under a "Comments (1)" link whose anchor id ends in the
            // question's Id.
            named.Comments.Add("Check <spelling>");
            session.AddPage("People", named, section);
            var settings = Settings(session);

            var html = new FormHtmlSummarizer(session, settings).GenerateSummary();
            Assert.Contains("<tr><th>Child</th><th>Age</th></tr>\n<tr><td><span>Tom</span></td><td><span>7</span></td></tr>\n"
                + "<tr><td><span>Sue</span></td><td><span><em>No answer</em></span></td></tr>", html);
            Assert.DoesNotContain("comments", html);

            settings.IncludeComments = true;
            html = new FormHtmlSummarizer(session, settings).GenerateSummary();
            Assert.Contains("<td>Ann\n<div class=\"comments\"><a id=\"comments-" + named.QuestionModel.Id + "\" href=\"#comments-" + named.QuestionModel.Id
                + "\">Comments (1)</a><ul><li>Check &lt;spelling&gt;</li>\n</ul></div></td>", html);
        }

        [Fact]
        public void GroupsJoinAnswersIntoOneRowWithTheirMarkers()
        {
            var session = Session();
            // The same "addr" group name on answers on two pages makes one row under the first
            // question's text. "Town" vanishes and its value is appended: separated by "&#32;" on
            // screen and by ", " in print. The "-hide" suffix drops the empty Phone row.
            session.AddPage("One", Ask("Address", "1 High St", "Street#summary-group-addr"), Ask("Phone", "", "Phone#summary-group-tel-hide"));
            // The "-noanswer-" suffix supplies the text shown in place of an empty answer, here
            // "None given".
            session.AddPage("Two", Ask("Between", "x"), Ask("Town", "Springfield", "Town#summary-group-addr"),
                Ask("Email", "", "Email#summary-group-mail-noanswer-None given"));
            var summarizer = new FormHtmlSummarizer(session, Settings(session));

            var screen = summarizer.GenerateSummary();
            var print = summarizer.GenerateSummary(SummaryType.Print);
            foreach (var html in new[] { screen, print })
            {
                Assert.DoesNotContain("Phone", html);
                Assert.DoesNotContain("Town", html);
                Assert.Contains("<tr><th>Email</th><td>None given</td></tr>", html);
                // No "{{group" text is expected to remain in either output.
                Assert.DoesNotContain("{{group", html);
            }
            Assert.Contains("<h3>One</h3><a href=\"?page=0\">Edit</a></div>\n<table class=\"table\">\n<tr><th>Address</th><td>1 High St&#32;Springfield</td></tr>\n</table>", screen);
            Assert.Contains("<tr><th>Address</th><td>1 High St, Springfield</td></tr>", print);
        }

        [Fact]
        public void PrintFillsHeaderAndCustomValuesFromATemplateFolder()
        {
            // A new folder under the temp path keeps this template apart from the files of other
            // tests.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.WriteAllText(Path.Combine(folder, "PrintSummaryBody.html"), "{{projectname}}|{{projectuser}}|{{projectrunid}}|{{projectlogid}}|{{ref}}|{{other}}|{{summarycontent}}");
            var session = Session();
            session.ProjectLog = 77;
            session.AddPage("P", Ask("A", "a"));
            // The projectuser value is expected to come from the Username registered for the
            // session's UserGuid.
            UserController.AddUser(new User { UserGuid = session.UserGuid, Username = "ann" });
            var settings = Settings(session, folder);
            // One key is given bare and one already in braces, and both are expected to be filled.
            // The value "A&17" is expected HTML-encoded as "A&amp;17".
            settings.CustomTemplateValues.Add("ref", "A&17");
            settings.CustomTemplateValues.Add("{{other}}", "B");

            var html = new FormHtmlSummarizer(session, settings).GenerateSummary(SummaryType.Print);
            Assert.StartsWith("Sample form|ann|" + session.Variables.RunId + "|77|A&amp;17|B|<div class=\"default\"", html);

            // Once the user guid matches no registered user, the user field is expected to be
            // empty.
            session.UserGuid = Guid.NewGuid();
            Assert.StartsWith("Sample form||", new FormHtmlSummarizer(session, settings).GenerateSummary(SummaryType.Print));
        }

        [Fact]
        public void ConnectorSettingsReadTheSavedValues()
        {
            var businessUnit = Guid.NewGuid();
            var identity = FormSummaryConnectorSettings.GetGlobalSettingIdentity();
            var saved = new System.Collections.Generic.Dictionary<Guid, string>();
            foreach (var setting in FormSummaryConnectorSettings.GetAvailableGlobalSettings())
            {
                saved.Add(setting.Id, setting.Name.Contains("page links") ? "yes" : setting.Name.Contains("collapsible") ? "True" : setting.Name + "!");
            }
            ConnectorSettingsElementTypeController.SaveConnectorSettingsElementTypes(businessUnit, identity.Id, saved);

            var settings = new FormSummaryConnectorSettings(businessUnit);
            Assert.False(settings.IncludePageLinks);
            Assert.True(settings.CollapsiblePages);
            Assert.Equal("HTML template path!", settings.HtmlTemplatePath);
            Assert.Equal("Default print list separator!", settings.PrintListSeparator);
        }
    }
}
