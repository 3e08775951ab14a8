/*
 * Checks that the summary custom question fills both its screen and print outputs in
 * UpdateAttributes, and that its own inputs override the saved global settings. The question sits
 * on page two and is expected to be left out of the summary it renders. WriteHtml, run without a
 * licence, is expected to write only the licence message.
 */
using Intelledox.Extension.CustomQuestion;
using Intelledox.QAWizard;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Xunit;
using static InfinitiFormSummaryExtension.Tests.Forms;

namespace InfinitiFormSummaryExtension.Tests
{
    public class FormSummaryQuestionTests
    {
        [Fact]
        public void UpdateAttributesFillsBothSummariesWithInputsOverGlobalSettings()
        {
            var session = Session();
            session.AddPage("Details", Ask("Name", "Ann Smith"), Ask("Pin", QuestionType.QuestionTypeEnum.Password, Said("1234")));
            session.AddPage("Summary", Ask("Form summary", QuestionType.QuestionTypeEnum.CustomQuestion));
            Settings(session);
            var question = new FormSummaryQuestion();
            var props = new CustomQuestionProperties { Question = session.Pages[1].GetAllChildQuestions()[0] };
            // The global setting shows password text; the question's input hides it.
            props.Inputs[question.GetAvailableInputs().Single(i => i.Name.StartsWith("Show password text")).Id] = "false";

            // InitialiseInputs runs before UpdateAttributes on the same props, and the outputs are
            // then read back from props by their output ids.
            question.InitialiseInputs(props);
            question.UpdateAttributes("q1", new NameValueCollection(), props);

            var outputs = question.GetAvailableOutputs();
            var screen = props.GetAttributeString(outputs.Single(o => o.Name == "HTML Summary").Id);
            var print = props.GetAttributeString(outputs.Single(o => o.Name == "Print Summary").Id);
            foreach (var summary in new[] { screen, print })
            {
                Assert.Contains("<tr><th>Name</th><td>Ann Smith</td></tr>", summary);
                // Eight asterisks in both outputs show that the input "false" overrode the global
                // setting.
                Assert.Contains("<tr><th>Pin</th><td>********</td></tr>", summary);
                Assert.DoesNotContain("Form summary", summary);
            }
            // Only the print output is checked for the form name as an h1 heading.
            Assert.Contains("<h1>Sample form</h1>", print);

            var writer = new StringWriter();
            question.WriteHtml("q1", props, writer);
            Assert.Equal("Form Summary Extension module license key not found.", writer.ToString());
        }
    }
}
