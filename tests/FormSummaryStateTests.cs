/*
 * Checks the HTML that the save-progress state writes: a wrapper with its own heading, only the
 * visited pages, no edit links and no danger styling. The first page is invalid and the saved
 * settings have page links on, so neither feature has any effect here.
 */
using Intelledox.Extension;
using Intelledox.Extension.State;
using System.IO;
using Xunit;
using static InfinitiFormSummaryExtension.Tests.Forms;

namespace InfinitiFormSummaryExtension.Tests
{
    public class FormSummaryStateTests
    {
        [Fact]
        public void SaveProgressShowsVisitedPagesWithoutLinksOrValidationMarks()
        {
            var session = Session();
            session.AddPage("First", Ask("A", "a")).IsValid = false;
            session.AddPage("Second", Ask("B", "b"));
            session.AddPage("Third", Ask("C", "c"));
            // Index 1 makes the first two pages visited and leaves "Third" out.
            session.MaximumVisitedPageIndex = 1;
            Assert.True(Settings(session).IncludePageLinks);

            var writer = new StringWriter();
            new FormSummaryState().WriteHtml(new StateProperties { Context = new ExtensionContext { BusinessUnitGuid = session.BusinessUnitGuid, Wizard = session } }, writer);

            var html = writer.ToString();
            Assert.StartsWith("<div class=\"form-summary-state\">\n<h2>Your answers so far</h2>\n<div class=\"form-summary\">\n<div class=\"panel panel-default\" id=\"summary-page-0\">\n"
                + "<div class=\"panel-heading\"><h3>First</h3></div>", html);
            Assert.Contains("<h3>Second</h3></div>", html);
            Assert.DoesNotContain("Third", html);
            // The output is expected to end by closing the inner summary div and then the outer
            // state div.
            Assert.EndsWith("</div>\n\n</div>\n", html);
        }
    }
}
