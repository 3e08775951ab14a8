/*
 * Runs the summary action against documents and mail written to disk in a new temp folder. The
 * constructor points DocumentController and EmailHelper at subfolders of that folder; xUnit builds
 * a new instance for each test, so each test gets its own folders. Run builds a one-page session,
 * saves settings with a chosen template path, and turns "name=value" strings into action inputs.
 * Most tests call CreateSummaryDocumentAsync directly, because RunAsync fails without a licence.
 */
using Intelledox.Controller;
using Intelledox.Extension;
using Intelledox.Extension.Action;
using Intelledox.Model;
using Intelledox.QAWizard;
using Intelledox.QAWizard.Design;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static InfinitiFormSummaryExtension.Tests.Forms;

namespace InfinitiFormSummaryExtension.Tests
{
    public class FormSummaryActionTests
    {
        private readonly FormSummaryAction _action = new FormSummaryAction();
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public FormSummaryActionTests()
        {
            DocumentController.DocumentFolder = Path.Combine(_folder, "documents");
            EmailHelper.PickupFolder = Path.Combine(_folder, "mail");
        }

        [Fact]
        public async Task HtmlSummaryIsStoredWithTheJobAndEmailed()
        {
            // The template sits in _folder itself, which Run passes as the HTML template path.
            File.WriteAllText(Path.Combine(_folder, "PrintSummaryBody.html"), "<p>Ref {{ref}}</p>{{summarycontent}}");
            // Each input is split only at its first '=', so the custom value stays "ref=A-17". The
            // two Email To inputs are expected joined in a single To header.
            var properties = Run(_folder, "Output format=Html", "Custom Template Value=ref=A-17", "Email Summary=true",
                "Email To=ann@example.com", "Email To=bob@example.com", "Email Subject=Your summary");

            await _action.CreateSummaryDocumentAsync(properties);

            // The document is expected under a folder named for the JobGuid. Its name
            // "Answers.html" matches the session's SaveAnswerFileName "Answers.xml" with the
            // extension changed to suit the format.
            var file = Path.Combine(DocumentController.DocumentFolder, properties.Context.JobGuid.ToString(), "Answers.html");
            var document = File.ReadAllText(file);
            Assert.StartsWith("<p>Ref A-17</p><div class=\"default\" id=\"summary-page-0\">\n<h2>Details</h2>\n", document);
            Assert.Contains("<tr><th>Name</th><td>Ann Smith</td></tr>", document);
            var mail = File.ReadAllText(Directory.GetFiles(EmailHelper.PickupFolder).Single());
            Assert.Contains("To: ann@example.com, bob@example.com", mail);
            Assert.Contains("Subject: Your summary", mail);
            // Only the first 76 base64 characters are compared, since MIME base64 lines break at
            // 76 characters.
            Assert.Contains("content-disposition: attachment; filename=Answers.html\r\n\r\n" + Convert.ToBase64String(File.ReadAllBytes(file)).Substring(0, 76), mail);
        }

        [Fact]
        public async Task RunRefusesWithoutLicenceAndTheRendererGetsFormatAndFooter()
        {
            var properties = Run("", "Output format=Docx", "Output filename=Summary.txt", "Page Number Template=Page {{page}} of {{numpages}}",
                "Page Number Format=font:Courier;size:9;align:right;color:Red");
            // Without a licence, RunAsync is expected to fail with a single message and to create
            // no document folder.
            var result = await _action.RunAsync(properties);
            Assert.Equal(ActionResultType.Failure, result.Result);
            Assert.Equal("Form Summary Extension module license key not found.", properties.Context.Wizard.Messages.Single().Text);
            Assert.False(Directory.Exists(DocumentController.DocumentFolder));

            await _action.CreateSummaryDocumentAsync(properties);
            // The requested "Summary.txt" is expected to be stored as "Summary.docx", so the
            // extension follows the output format.
            var document = File.ReadAllLines(Path.Combine(DocumentController.DocumentFolder, properties.Context.JobGuid.ToString(), "Summary.docx"));
            // Lines holding user, time and run values that change between runs are filtered out.
            // The footer's {{page}} and {{numpages}} are expected as {PAGE} and {NUMPAGES}.
            Assert.Equal(new[] { "Docx", "Details", "Name Ann Smith", "Footer: Page {PAGE} of {NUMPAGES}", "Footer font: Courier, 9, Red, Right" },
                document.Where(l => !l.StartsWith("User:") && !l.StartsWith("Generated:") && !l.StartsWith("Run ID:") && !l.StartsWith("Log ID:") && l != "Sample form"));

            properties = Run("", "Output format=Rtf");
            await _action.CreateSummaryDocumentAsync(properties);
            // An unknown format is expected to add a message and fall back to Pdf.
            Assert.Equal("Invalid value for setting [Output format]. Using default 'Pdf'.", properties.Context.Wizard.Messages.Single().Text);
            Assert.Equal("Pdf", File.ReadLines(Path.Combine(DocumentController.DocumentFolder, properties.Context.JobGuid.ToString(), "Answers.pdf")).First());

            properties = Run("", "Output format=Pdf", "Page Number Template=Page {{page}}", "Page Number Format=size 9");
            // A page number format without the "key:value;" form used above is expected to end in
            // IndexOutOfRangeException.
            await Assert.ThrowsAsync<IndexOutOfRangeException>(() => _action.CreateSummaryDocumentAsync(properties));
        }

        /// <summary>
        /// A one-page form run by the action with the given "Input name=value" inputs.
        /// </summary>
        private ActionProperties Run(string templatePath, params string[] inputs)
        {
            var session = Session();
            session.AddPage("Details", Ask("Name", "Ann Smith"));
            Settings(session, templatePath);
            var properties = new ActionProperties { Context = new ExtensionContext { BusinessUnitGuid = session.BusinessUnitGuid, Wizard = session, JobGuid = Guid.NewGuid() } };
            foreach (var input in inputs.Select(i => i.Split(new[] { '=' }, 2)))
            {
                // Single throws unless exactly one available input name starts with the given
                // prefix.
                properties.ActionInputs.Add(new ActionInput { ElementTypeId = _action.GetAvailableInputs().Single(a => a.Name.StartsWith(input[0])).Id, OutputValue = input[1] });
            }
            return properties;
        }
    }
}
