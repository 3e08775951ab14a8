/*
 * Checks the summary card question. Given the id of a data source question, it is expected to
 * write a style block and then one card per data row, pairing each column's answer name with that
 * row's value, HTML-encoded. Given the id of any other kind of question, it is expected to write
 * only an error text.
 */
using Intelledox.Extension.CustomQuestion;
using Intelledox.QAWizard;
using System.IO;
using Xunit;
using static InfinitiFormSummaryExtension.Tests.Forms;

namespace InfinitiFormSummaryExtension.Tests
{
    public class SummaryCardQuestionTests
    {
        [Fact]
        public void RowsOfTheDataSourceBecomeCardsAndOtherQuestionsAnError()
        {
            var session = Session();
            // The fixed Id 500 lets the test pass the id as text; FindQuestion matches ids by
            // their string form.
            var contacts = new DatasourceQuestion { QuestionModel = { Id = 500 } };
            // Each DatasourceAnswer is a column and its Values are rows, so card 1 expects "Bob"
            // with "1" and card 2 "Cara <Lee>" with "2".
            contacts.Answers.Add(new DatasourceAnswer { AnswerModel = { Name = "Name" }, Values = { "Bob", "Cara <Lee>" } });
            contacts.Answers.Add(new DatasourceAnswer { AnswerModel = { Name = "Phone & fax" }, Values = { "1", "2" } });
            var text = Ask("Name", "Ann");
            var cards = Ask("Cards", QuestionType.QuestionTypeEnum.CustomQuestion);
            session.AddPage("Contacts", contacts, text, cards);
            var question = new SummaryCardQuestion();

            var html = Render(question, cards, "500");
            Assert.StartsWith("<style>.summary-card {", html);
            Assert.Contains("</style><div class=\"summary-card\">\n<div class=\"summary-card-type\">Contact</div>\n<dl>\n"
                + "<dt>Name</dt><dd>Bob</dd>\n<dt>Phone &amp; fax</dt><dd>1</dd>\n</dl>\n</div>\n<div class=\"summary-card\">", html);
            Assert.Contains("<dt>Name</dt><dd>Cara &lt;Lee&gt;</dd>\n<dt>Phone &amp; fax</dt><dd>2</dd>\n</dl>\n</div>\n", html);

            // A plain text question's id is expected to give only the error message, with no style
            // block.
            Assert.Equal("Summary card error: must include reference to a data source question.", Render(question, cards, text.QuestionModel.Id.ToString()));
        }

        private static string Render(SummaryCardQuestion question, Question cards, string dataQuestionId)
        {
            var props = new CustomQuestionProperties { Question = cards };
            // The first available input holds the referenced question's id as a string.
            props.Inputs[question.GetAvailableInputs()[0].Id] = dataQuestionId;
            var writer = new StringWriter();
            question.WriteHtml("q", props, writer);
            return writer.ToString();
        }
    }
}
