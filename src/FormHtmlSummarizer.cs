/*
 * Renders a wizard session's answers as an HTML summary, for the screen or for print, by filling
 * placeholder templates. SummaryTemplate loads the HTML fragments for the chosen type from a
 * configured folder or from embedded resources. GenerateSummary then walks the session's pages and
 * uses marker suffixes on answer names to decide whether each page is shown and which page
 * fragment it gets, rendering its questions through SummarizeLayoutChildren. After all pages are
 * rendered, each entry in _summaryGroups fills its group label and value placeholders in the
 * collected content, and the result goes into the body's {{summarycontent}} slot. The separator
 * and group state are reset at the start of each GenerateSummary call, so one instance can render
 * several summaries in turn.
 */
using Intelledox.Common;
using Intelledox.Controller;
using Intelledox.Model;
using Intelledox.QAWizard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;

namespace InfinitiFormSummaryExtension
{
    public partial class FormHtmlSummarizer
    {
        /// <summary>
        /// Supplies the template folder, page filters and display switches; no member shown here
        /// writes to it.
        /// </summary>
        private FormSummaryConnectorSettings _summarySettings;
        /// <summary>
        /// The separator of the summary being built: ListSeparator on screen, PrintListSeparator in
        /// print, so the shared settings are left unchanged.
        /// </summary>
        private string _listSeparator;
        /// <summary>
        /// The session whose pages, user, run id and project log feed the summary.
        /// </summary>
        private WizardSession _wizardSession;
        /// <summary>
        /// Group entries whose {{group-ID-label}} and {{group-ID-value}} placeholders are replaced
        /// in the page content only after every page has been rendered; cleared at the start of
        /// each summary.
        /// </summary>
        private Dictionary<string, SummaryGroupItem> _summaryGroups = new Dictionary<string, SummaryGroupItem>();

        public FormHtmlSummarizer(WizardSession wizardSession, FormSummaryConnectorSettings summarySettings)
        {
            _wizardSession = wizardSession;
            _summarySettings = summarySettings;
        }

        public string GenerateSummary(SummaryType summaryType = SummaryType.Screen)
        {
            // Every fragment is reloaded on each call, so edited template files are picked up by
            // the next summary.
            var summaryTemplate = new SummaryTemplate(_summarySettings.HtmlTemplatePath, summaryType);
            // Groups belong to one summary, so a print summary after a screen one starts afresh.
            _summaryGroups.Clear();
            // Reset to the screen separator first, so a screen summary that follows a print one
            // does not keep the print separator.
            _listSeparator = _summarySettings.ListSeparator;
            var summaryHtml = summaryTemplate.Body;

            if (summaryType == SummaryType.Print)
            {
                // Override the list separator
                _listSeparator = _summarySettings.PrintListSeparator;

                // If no user is found for the session's UserGuid, {{projectuser}} is filled with
                // an empty string.
                var projectUser = UserController.GetUser(_wizardSession.UserGuid);
                var projectUsername = string.Empty;
                if (projectUser != null) projectUsername = projectUser.Username;

                // Header placeholders are replaced in the body before {{summarycontent}} is
                // filled, so the same tokens typed into answers stay literal in the output. Every
                // value is HTML-encoded. The generated time comes from the server's local clock
                // and shows the day, the abbreviated month, a four-digit year and 12-hour time
                // with an AM/PM marker.
                summaryHtml = summaryHtml
                    .Replace("{{projectname}}", WebUtility.HtmlEncode(_wizardSession.WizardModel.Name))
                    .Replace("{{projectuser}}", WebUtility.HtmlEncode(projectUsername))
                    .Replace("{{projectgenerated}}", WebUtility.HtmlEncode(string.Format("{0:d MMM yyyy h:mm tt}", DateTime.Now)))
                    .Replace("{{projectrunid}}", WebUtility.HtmlEncode(_wizardSession.Variables.RunId.ToString()))
                    .Replace("{{projectlogid}}", WebUtility.HtmlEncode(_wizardSession.ProjectLog.ToString()));

                if (_summarySettings.CustomTemplateValues != null)
                {
                    foreach (var templateValue in _summarySettings.CustomTemplateValues)
                    {
                        var templateKey = templateValue.Key;
                        // Keys get braces only where they are missing, so "client", "{{client" and
                        // "{{client}}" all target {{client}}. Custom values run after the built-in
                        // replacements, so a key such as projectname finds nothing left to
                        // replace. They apply only to print summaries.
                        if (!templateKey.StartsWith("{{")) templateKey = "{{" + templateKey;
                        if (!templateKey.EndsWith("}}")) templateKey += "}}";
                        summaryHtml = summaryHtml.Replace(templateKey, WebUtility.HtmlEncode(templateValue.Value));
                    }
                }
            }

            var summaryContent = string.Empty;

            // Counts every page, skipped ones included, because it is incremented at the bottom of
            // the loop; {{pageid}} and {{pagenavid}} therefore carry the page's position in
            // _wizardSession.Pages.
            int pageIndex = 0;
            foreach (var page in _wizardSession.Pages)
            {
                bool includePagePassValidation = true;
                // With VisitedPagesOnly set, pages past the furthest visited index are left out: a
                // MaximumVisitedPageIndex of 2 keeps pages 0, 1 and 2.
                if (_summarySettings.VisitedPagesOnly && pageIndex > _wizardSession.MaximumVisitedPageIndex) includePagePassValidation = false;

                if (!_summarySettings.ExcludePages.Contains(page.PageModel.Name) && includePagePassValidation)
                {
                    if (page.Children != null)
                    {
                        // A page starts from its own visibility, and answers whose names end in
                        // the marker suffixes below can override that.
                        var includePage = page.IsVisible;
                        var collapsiblePage = false;

                        if (!_summarySettings.ExcludePages.Contains(page.PageModel.Name))
                        {
                            var questions = page.GetAllChildQuestions();
                            foreach (var pageQuestion in questions)
                            {
                                // Answers are checked in order and the last include or exclude
                                // marker wins. On a visible page, an answer ending
                                // "#summary-page-include" followed by one ending
                                // "#summary-page-exclude" hides the page, while the reverse order
                                // shows it; on a hidden page, an include marker alone is enough to
                                // show it. These two suffixes ignore case, but the collapsible
                                // markers below do not.
                                foreach (var pageAnswer in pageQuestion.Answers)
                                {
                                    if (includePage && pageAnswer.AnswerModel.Name.EndsWith("#summary-page-exclude", StringComparison.OrdinalIgnoreCase))
                                    {
                                        includePage = false;
                                    }

                                    if (!includePage && pageAnswer.AnswerModel.Name.EndsWith("#summary-page-include", StringComparison.OrdinalIgnoreCase))
                                    {
                                        includePage = true;
                                    }

                                    // collapsiblePage means this page flips the CollapsiblePages
                                    // default: the "notcollapsible" suffix counts only when
                                    // collapsing is on, and the "collapsible" suffix only when it
                                    // is off.
                                    if ((_summarySettings.CollapsiblePages && pageAnswer.AnswerModel.Name.EndsWith("#summary-page-notcollapsible"))
                                        || (!_summarySettings.CollapsiblePages && pageAnswer.AnswerModel.Name.EndsWith("#summary-page-collapsible"))
                                    )
                                    {
                                        collapsiblePage = true;
                                    }
                                }
                            }
                        }

                        if (includePage)
                        {
                            var pageTemplate = string.Empty;
                            // Works as an exclusive-or. With CollapsiblePages on and no marker, or
                            // off with a "#summary-page-collapsible" marker, the page uses
                            // PageCollapsible. With CollapsiblePages on and a "notcollapsible"
                            // marker, or off with no marker, it uses Page.
                            if ((_summarySettings.CollapsiblePages && !collapsiblePage)
                                || (!_summarySettings.CollapsiblePages && collapsiblePage))
                                pageTemplate = summaryTemplate.PageCollapsible;
                            else
                                pageTemplate = summaryTemplate.Page;

                            var pageLinkHtml = string.Empty;
                            // A hidden page shown only through an include marker gets no link,
                            // because a link needs page.IsVisible as well as IncludePageLinks.
                            if (_summarySettings.IncludePageLinks && page.IsVisible)
                            {
                                pageLinkHtml = summaryTemplate.PageLink;
                                pageLinkHtml = pageLinkHtml.Replace("{{pagenavid}}", pageIndex.ToString());
                            }

                            // The class is "danger" for an invalid page unless
                            // DisableValidationCheck is set, and "default" otherwise.
                            var pageValidationClass = "default";

                            if (!_summarySettings.DisableValidationCheck)
                            {
                                if (!page.IsValid) pageValidationClass = "danger";
                            }

                            // A page whose questions render to blank or whitespace is dropped
                            // entirely, header included.
                            var questionOutput = SummarizeLayoutChildren(page.Children, summaryTemplate, false);
                            if (!string.IsNullOrWhiteSpace(questionOutput))
                            {
                                // {{summaryquestions}} is replaced last, so placeholder text
                                // inside the rendered questions is not substituted. The page name
                                // is sanitized, while the question markup is inserted as-is.
                                pageTemplate = pageTemplate.Replace("{{summarypagename}}", HtmlParsing.Sanitize(page.PageModel.Name))
                                    .Replace("{{pagevalidationclass}}", pageValidationClass)
                                    .Replace("{{pagelink}}", pageLinkHtml)
                                    .Replace("{{pageid}}", pageIndex.ToString())
                                    .Replace("{{summaryquestions}}", questionOutput);

                                summaryContent += pageTemplate;
                            }
                        }
                    }
                }
                pageIndex++;
            }

            if (_summaryGroups != null && _summaryGroups.Count > 0)
            {
                foreach (var item in _summaryGroups)
                {
                    var labelKey = "{{group-" + item.Value.GroupID + "-label}}";
                    var valueKey = "{{group-" + item.Value.GroupID + "-value}}";
                    var groupValue = string.Empty;

                    // Values are joined in ascending key order. Once the result is non-empty, each
                    // further value is preceded by the break stored under that value's own key, so
                    // AnswerBreaks needs a key for each such value. For example, AnswerValues {1:
                    // "A", 3: "B"} with AnswerBreaks {3: ", "} gives "A, B".
                    foreach (var itemValue in item.Value.AnswerValues)
                    {
                        if (!string.IsNullOrEmpty(groupValue)) groupValue += item.Value.AnswerBreaks[itemValue.Key];
                        groupValue += itemValue.Value;
                    }

                    // With HideOnNoAnswer, an empty group removes its whole raw question
                    // placeholder from the content, label included. Otherwise
                    // NoAnswerOverrideText, or the no-answer fragment when that is empty, stands
                    // in for the missing value.
                    if (string.IsNullOrEmpty(groupValue) && item.Value.HideOnNoAnswer)
                    {
                        summaryContent = summaryContent.Replace(item.Value.RawQuestionPlaceholder, "");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(groupValue))
                        {
                            if (!string.IsNullOrEmpty(item.Value.NoAnswerOverrideText)) groupValue = item.Value.NoAnswerOverrideText;
                            else groupValue = summaryTemplate.QuestionNoAnswer;
                        }
                        // Replace fills every occurrence in the whole content; the label is
                        // HTML-encoded but the joined value is inserted as markup.
                        summaryContent = summaryContent.Replace(labelKey, WebUtility.HtmlEncode(item.Value.QuestionText))
                                .Replace(valueKey, groupValue);
                    }
                }
            }

            summaryHtml = summaryHtml.Replace("{{summarycontent}}", summaryContent);

            return summaryHtml;
        }

        /// <summary>
        /// Base64-encodes the image and defers to the string overload; a null or empty array passes
        /// an empty string, which returns defaultAnswer.
        /// </summary>
        private string SummarizeImageFragment(Question imageQuestion, SummaryTemplate summaryTemplate, string defaultAnswer,
            string imageName, byte[] imageBinary)
        {
            var imageOutput = string.Empty;
            if (imageBinary != null && imageBinary.Length > 0)
                imageOutput = Convert.ToBase64String(imageBinary);
            return SummarizeImageFragment(imageQuestion, summaryTemplate, defaultAnswer, imageName, imageOutput);
        }

        /// <summary>
        /// Returns defaultAnswer when there is no image data; otherwise fills the image fragment
        /// with the name, the data and a display size.
        /// </summary>
        private string SummarizeImageFragment(Question imageQuestion, SummaryTemplate summaryTemplate, string defaultAnswer,
            string imageName, string imageBase64)
        {
            var imageOutput = defaultAnswer;

            if (!string.IsNullOrEmpty(imageBase64))
            {
                // The default box is 250 by 150 pixels. Answers ending "#summary-imagesize" set
                // the size for both summary types, and a later one overwrites an earlier one. The
                // "-print" and "-html" variants apply only to the matching type and stop the scan
                // once they set a size, so any general marker after them is ignored.
                string imageWidth = "250";
                string imageHeight = "150";
                bool sizeOverridden = false;

                foreach (var imgAnswer in imageQuestion.Answers)
                {
                    if (imgAnswer.AnswerModel.Name.EndsWith("#summary-imagesize") ||
                        (summaryTemplate.Type == SummaryType.Print && imgAnswer.AnswerModel.Name.EndsWith("#summary-imagesize-print")) ||
                        (summaryTemplate.Type == SummaryType.Screen && imgAnswer.AnswerModel.Name.EndsWith("#summary-imagesize-html")))
                    {
                        var imageSettings = imgAnswer.AnswerModel.ImageSettings;
                        // Only pixel-based settings with a positive MaxHeight or MaxWidth are
                        // used. Convert.ToInt32 rounds to the nearest whole number with halves
                        // going to the even one, so 120.5 becomes 120.
                        if (imageSettings != null && imageSettings.UnitOfMeasure == UnitsOfMeasure.Pixel)
                        {
                            if (imageSettings.MaxHeight > 0)
                            {
                                imageHeight = Convert.ToInt32(imageSettings.MaxHeight).ToString();
                                if (!imgAnswer.AnswerModel.Name.EndsWith("#summary-imagesize")) sizeOverridden = true;
                            }
                            if (imageSettings.MaxWidth > 0)
                            {
                                imageWidth = Convert.ToInt32(imageSettings.MaxWidth).ToString();
                                if (!imgAnswer.AnswerModel.Name.EndsWith("#summary-imagesize")) sizeOverridden = true;
                            }
                        }
                    }

                    if (sizeOverridden) break;
                }

                imageOutput = summaryTemplate.ImageQuestion;

                // The file type is always "png"; the name is HTML-encoded and the base64 text goes
                // in unchanged.
                imageOutput = imageOutput.Replace("{{imagename}}", WebUtility.HtmlEncode(imageName))
                    .Replace("{{imagefiletype}}", "png").Replace("{{imagebase64}}", imageBase64)
                    .Replace("{{imagewidth}}", imageWidth).Replace("{{imageheight}}", imageHeight);
            }

            return imageOutput;
        }

        /// <summary>
        /// Selects the template file prefix and which image size markers apply; Screen is the
        /// default for both GenerateSummary and SummaryTemplate.
        /// </summary>
        public enum SummaryType
        {
            Screen,
            Print
        }

        /// <summary>
        /// State for one summary group: GenerateSummary joins AnswerValues with AnswerBreaks and
        /// writes QuestionText into the label placeholder. With HideOnNoAnswer and no value, it
        /// removes RawQuestionPlaceholder instead.
        /// </summary>
        private class SummaryGroupItem
        {
            public string GroupID { get; set; }
            public string QuestionText { get; set; }
            public SortedList<int, string> AnswerValues { get; set; }
            public SortedList<int, string> AnswerBreaks { get; set; }
            public bool HideOnNoAnswer { get; set; }
            public string NoAnswerOverrideText { get; set; }
            public string RawQuestionPlaceholder { get; set; }
        }

        /// <summary>
        /// Holds the HTML fragments for one summary type, each loaded once in the constructor.
        /// </summary>
        private class SummaryTemplate
        {
            public string Body;
            public string Page;
            public string PageCollapsible;
            public string PageLink;
            public string Question;
            public string MultiChoice;
            public string MultiChoiceSelected;
            public string MultiChoiceUnselected;
            public string QuestionNoAnswer;
            public string ImageQuestion;
            public string RepeatingSection;
            public string RepeatingSectionColumnLabel;
            public string RepeatingSectionRow;
            public string RepeatingSectionColumn;
            public string RepeatingSectionQuestionValue;
            public string QuestionComments;
            public string QuestionCommentsLink;
            public string QuestionComment;
            public SummaryType Type = SummaryType.Screen;

            /// <summary>
            /// Set only when the configured folder exists; otherwise it stays null and every
            /// fragment comes from the embedded resources.
            /// </summary>
            private string _templatePath;

            public SummaryTemplate(string templatePath, SummaryType summaryType = SummaryType.Screen)
            {
                Type = summaryType;

                if (!string.IsNullOrWhiteSpace(templatePath))
                {
                    if (!Path.IsPathRooted(templatePath))
                    {
                        // A relative path is resolved against the web application root, taken as
                        // the bin directory with "\bin" removed: a bin directory of ...\site\bin\
                        // gives ...\site\, and the path is combined with that.
                        var webBasePath = HttpRuntime.BinDirectory.Replace("\\bin", "");
                        templatePath = Path.Combine(webBasePath, templatePath);
                    }

                    if (Directory.Exists(templatePath))
                    {
                        _templatePath = templatePath;
                    }
                }

                // Print uses the "PrintSummary" prefix and any other type uses "HtmlSummary",
                // giving names such as PrintSummaryBody.html or HtmlSummaryBody.html.
                var filePrefix = string.Empty;
                switch (summaryType)
                {
                    case (SummaryType.Print):
                        filePrefix = "PrintSummary";
                        break;
                    default:
                        filePrefix = "HtmlSummary";
                        break;
                }

                // Each fragment falls back on its own, so a folder may override only some files
                // while the rest come from the embedded copies.
                Body = GetHtmlResource(filePrefix + "Body.html");
                Page = GetHtmlResource(filePrefix + "Page.html");
                PageLink = GetHtmlResource(filePrefix + "PageLink.html");
                Question = GetHtmlResource(filePrefix + "Question.html");
                MultiChoice = GetHtmlResource(filePrefix + "Question-MultiChoice.html");
                MultiChoiceSelected = GetHtmlResource(filePrefix + "Question-MultiChoiceSelected.html");
                MultiChoiceUnselected = GetHtmlResource(filePrefix + "Question-MultiChoiceUnselected.html");
                PageCollapsible = GetHtmlResource(filePrefix + "PageCollapsible.html");
                QuestionNoAnswer = GetHtmlResource(filePrefix + "Question-NoAnswer.html");
                ImageQuestion = GetHtmlResource(filePrefix + "Question-Image.html");
                RepeatingSection = GetHtmlResource(filePrefix + "RepeatingSection.html");
                RepeatingSectionColumnLabel = GetHtmlResource(filePrefix + "RepeatingSection-ColumnLabel.html");
                RepeatingSectionRow = GetHtmlResource(filePrefix + "RepeatingSection-Row.html");
                RepeatingSectionColumn = GetHtmlResource(filePrefix + "RepeatingSection-Column.html");
                RepeatingSectionQuestionValue = GetHtmlResource(filePrefix + "RepeatingSection-QuestionValue.html");
                QuestionComments = GetHtmlResource(filePrefix + "Question-Comments.html");
                QuestionCommentsLink = GetHtmlResource(filePrefix + "Question-CommentsLink.html");
                QuestionComment = GetHtmlResource(filePrefix + "Question-Comment.html");
            }

            /// <summary>
            /// Prefers a file of that name in the template folder; otherwise reads the embedded
            /// resource under the InfinitiFormSummaryExtension.HtmlTemplates. prefix. If neither
            /// exists, the resource stream is null, the StreamReader constructor throws, and the
            /// whole summary fails.
            /// </summary>
            private string GetHtmlResource(string resourceFilename)
            {
                if (!string.IsNullOrWhiteSpace(_templatePath)
                    && File.Exists(Path.Combine(_templatePath, resourceFilename)))
                {
                    return File.ReadAllText(Path.Combine(_templatePath, resourceFilename));
                }
                else
                {
                    // The prefix is added only when missing, so a name that is already prefixed is
                    // not doubled.
                    if (!resourceFilename.StartsWith("InfinitiFormSummaryExtension.HtmlTemplates.")) resourceFilename = "InfinitiFormSummaryExtension.HtmlTemplates." + resourceFilename;

                    var assembly = Assembly.GetExecutingAssembly();
                    var resourceStream = assembly.GetManifestResourceStream(resourceFilename);
                    using (StreamReader reader = new StreamReader(resourceStream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
    }
}
