/*
 * Drives the extension assembly without the host. Main finds every concrete custom-question, state
 * and action extension type in the loaded assembly and creates each through its public
 * parameterless constructor. It then runs, in turn, the Form Summary question, two Summary Card
 * questions, the state extension and the action, writing what comes back to files or the console.
 * All of them get the one session that SampleForm builds, so the user, the global settings and the
 * stub folders are set under that session's GUIDs before the extensions that receive it run.
 * Changes made to the session, such as the furthest visited page, carry into the later steps. Ask,
 * Choice and Said are the helpers that SampleForm builds its questions and answers with.
 */
using Intelledox.Controller;
using Intelledox.Extension;
using Intelledox.Extension.Action;
using Intelledox.Extension.CustomQuestion;
using Intelledox.Extension.State;
using Intelledox.QAWizard;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;

namespace InfinitiFormSummaryExtension.Example
{
    /// <summary>
    /// The example start. It plays the host's part: finds the extensions in the built assembly by
    /// their base types, loads one small form into the host stand-in and runs each extension the
    /// way the host does, writing what they give into the output folder named on the command line.
    /// </summary>
    class Program
    {
        private const string SamplePng = "iVBORw0KGgoAAAANSUhEUgAAAHgAAAA8CAIAAAAiz+n/AAAAaklEQVR42u3QQQ0AAAgEoMtnKVPZzxbOBxsJSPVwIApEi0a0aNEWRItGtGjRFkSLRrRo0YgWjWjRohEtGtGiRSNaNKJFi0a0aESLFo1o0YgWLRrRohEtWjSiRSNatGhEi0a0aNGIFo3oXxacofooamLa2QAAAABJRU5ErkJggg==";

        static void Main(string[] args)
        {
            // CreateDirectory also succeeds when the folder already exists, so a rerun reuses it
            // and overwrites files of the same name; FullName makes the path absolute for the
            // messages printed below.
            var outputFolder = Directory.CreateDirectory(args.Length > 0 ? args[0] : "output").FullName;
            // Abstract types are left out because Activator.CreateInstance cannot create them, and
            // every kept type needs a public parameterless constructor or CreateInstance throws
            // here.
            var extensions = Assembly.Load("InfinitiFormSummaryExtension").GetTypes()
                .Where(t => !t.IsAbstract && (typeof(CustomQuestionExtension).IsAssignableFrom(t) || typeof(StateExtension).IsAssignableFrom(t)
                    || typeof(ActionConnector).IsAssignableFrom(t)))
                .Select(Activator.CreateInstance).ToList();
            // First throws InvalidOperationException when no custom question reports the identity
            // name "Form Summary", so the run stops here.
            var formSummary = extensions.OfType<CustomQuestionExtension>().First(e => e.ExtensionIdentity.Name == "Form Summary");

            var session = SampleForm();
            // Registered under the session's UserGuid, so UserController.GetUser for that user
            // returns this record instead of null.
            UserController.AddUser(new User { UserGuid = session.UserGuid, Username = "ann.smith" });
            // The business unit's global settings as an administrator saves them; a relative
            // template path needs a web root, so the embedded templates are used.
            ConnectorSettingsElementTypeController.SaveConnectorSettingsElementTypes(session.BusinessUnitGuid, formSummary.GlobalSettingIdentity.Id,
                formSummary.GetAvailableGlobalSettings().ToDictionary(s => s.Id, s => s.Name == "HTML template path" ? string.Empty : s.DefaultValue));

            // The Form Summary question, with the designer's inputs over the global settings.
            var summaryProperties = new CustomQuestionProperties { Question = session.FindQuestion("10") };
            // Inputs are matched by the start of their names, so this depends on the extension's
            // input wording; an input that matches nothing gets no entry in Inputs.
            foreach (var input in formSummary.GetAvailableInputs())
            {
                if (input.Name.StartsWith("Include all multiple choice") || input.Name.StartsWith("Include comments")) summaryProperties.Inputs[input.Id] = "true";
                if (input.Name.StartsWith("Show password text")) summaryProperties.Inputs[input.Id] = "false";
            }
            // The calls keep the host's order: InitialiseInputs, whose base copies each Inputs
            // entry into Attributes, then UpdateAttributes with an empty form collection because
            // no values are posted here, and only then are the outputs read.
            formSummary.InitialiseInputs(summaryProperties);
            formSummary.UpdateAttributes("q10", new NameValueCollection(), summaryProperties);
            foreach (var output in formSummary.GetAvailableOutputs())
            {
                // The file name is the output name lower-cased with spaces turned into hyphens, so
                // an output named "Summary HTML" would go to summary-html.html.
                var file = Path.Combine(outputFolder, output.Name.ToLower().Replace(' ', '-') + ".html");
                // GetAttributeString gives null for an output that was never set, and
                // File.WriteAllText then writes an empty file.
                File.WriteAllText(file, summaryProperties.GetAttributeString(output.Id));
                Console.WriteLine("Form Summary output \"{0}\" written to {1}", output.Name, file);
            }
            var writer = new StringWriter();
            // WriteHtml gets the same "q10" control prefix that UpdateAttributes was given.
            formSummary.WriteHtml("q10", summaryProperties, writer);
            Console.WriteLine("Form Summary question on screen: " + writer);

            // Summary Card questions: one names the data-source question, one a text question.
            var summaryCard = extensions.OfType<CustomQuestionExtension>().First(e => e.ExtensionIdentity.Name == "Summary Card");
            foreach (var cardQuestion in new[] { "12", "13" })
            {
                var cardProperties = new CustomQuestionProperties { Question = session.FindQuestion(cardQuestion) };
                // Single throws unless Summary Card declares exactly one input. Question 12 names
                // 11, the data-source question, and question 13 names 1, the Full name text
                // question.
                cardProperties.Inputs[summaryCard.GetAvailableInputs().Single().Id] = cardQuestion == "12" ? "11" : "1";
                summaryCard.InitialiseInputs(cardProperties);
                writer = new StringWriter();
                summaryCard.WriteHtml("q" + cardQuestion, cardProperties, writer);
                var file = Path.Combine(outputFolder, "summary-card-" + cardQuestion + ".html");
                File.WriteAllText(file, writer.ToString());
                Console.WriteLine("Summary Card question {0} written to {1}", cardQuestion, file);
            }

            // Saving progress when the furthest page reached is the second of four.
            session.MaximumVisitedPageIndex = 1;
            writer = new StringWriter();
            // Single assumes the assembly holds exactly one state extension; none or a second one
            // throws here.
            extensions.OfType<StateExtension>().Single().WriteHtml(new StateProperties
            {
                Context = new ExtensionContext { BusinessUnitGuid = session.BusinessUnitGuid, Wizard = session }
            }, writer);
            var progressFile = Path.Combine(outputFolder, "save-progress.html");
            File.WriteAllText(progressFile, writer.ToString());
            Console.WriteLine("Form Summary State written to " + progressFile);

            // The Form Summary action as a workflow runs it, storing into and mailing to folders
            // under the output folder.
            var action = extensions.OfType<ActionConnector>().Single();
            // Both are static fields of the stub controllers, so they must be set before RunAsync
            // runs for documents and mail to land under the output folder.
            DocumentController.DocumentFolder = Path.Combine(outputFolder, "documents");
            EmailHelper.PickupFolder = Path.Combine(outputFolder, "mail");
            var actionProperties = new ActionProperties
            {
                Context = new ExtensionContext { BusinessUnitGuid = session.BusinessUnitGuid, Wizard = session, JobGuid = Guid.NewGuid(), UserGuid = session.UserGuid }
            };
            // Each entry is "name=value". Email To appears twice, which adds two inputs with the
            // same ElementTypeId.
            foreach (var input in new[] { "Output format=Docx", "Output filename=Membership summary", "Exclude pages=Summary",
                "Page Number Template=Page {{page}} of {{numpages}}", "Page Number Format=font:Arial;size:9;align:right",
                "Email Summary=true", "Email To=ann@example.com", "Email To=office@example.com" })
            {
                // The split happens at the first '=' only, so a value may itself contain '='.
                var nameValue = input.Split(new[] { '=' }, 2);
                // The name is matched against the start of the input names; Single throws when no
                // input or more than one input starts with it.
                actionProperties.ActionInputs.Add(new ActionInput { ElementTypeId = action.GetAvailableInputs().Single(i => i.Name.StartsWith(nameValue[0])).Id, OutputValue = nameValue[1] });
            }
            // .Result blocks until RunAsync finishes and wraps any exception it throws in an
            // AggregateException.
            var result = action.RunAsync(actionProperties).Result;
            Console.WriteLine("Form Summary action: " + result.Result);
            foreach (var message in session.Messages) Console.WriteLine("  {0}: {1}", message.Level, message.Text);
        }

        /// <summary>
        /// A form of four pages, all visited, the last holding the Form Summary question, a data-source
        /// question and two Summary Card questions.
        /// </summary>
        static WizardSession SampleForm()
        {
            // Page indexes count from zero, so 3 is the fourth and last page.
            var session = new WizardSession
            {
                UserGuid = Guid.NewGuid(),
                ProjectGuid = Guid.NewGuid(),
                BusinessUnitGuid = Guid.NewGuid(),
                ProjectLog = 1042,
                SaveAnswerFileName = "Membership application.xml",
                MaximumVisitedPageIndex = 3
            };
            session.WizardModel.Name = "Membership application";
            session.WizardModel.BusinessUnitGuid = session.BusinessUnitGuid;
            session.Variables.RunId = Guid.NewGuid();

            var fullName = Ask(1, "Full name", QuestionType.QuestionTypeEnum.Text, Said("Ann Smith"));
            fullName.Comments.Add("As written on the passport");
            // Address and Town have answer names ending in #summary-group-address, so the
            // summarizer shows them as one row labelled Address, the first member's text.
            session.AddPage("Your details", fullName,
                Ask(2, "Password", QuestionType.QuestionTypeEnum.Password, Said("s3cret")),
                Ask(3, "Contact by", QuestionType.QuestionTypeEnum.MultipleChoice,
                    Choice("Email", true), Choice("Phone", false), Choice("Post", true)),
                Ask(4, "Address", QuestionType.QuestionTypeEnum.Text, Said("1 High Street", "Street#summary-group-address")),
                Ask(5, "Town", QuestionType.QuestionTypeEnum.Text, Said("Springfield", "Town#summary-group-address")));
            // The photo gets the decoded PNG bytes in ImageBinary, while the signature gets the
            // same PNG as base64 text, which is how SummarizeAnswer reads signatures.
            session.AddPage("Documents",
                Ask(6, "Photo", QuestionType.QuestionTypeEnum.Image, new Answer
                {
                    AnswerModel = { Name = "Photo#summary-imagesize" },
                    Value = "photo.png",
                    ImageBinary = Convert.FromBase64String(SamplePng)
                }),
                Ask(7, "Signature", QuestionType.QuestionTypeEnum.Signature, Said(SamplePng)));
            var children = new RepeatingSection();
            children.Rows.Add(new RepeatingSectionRow { Children = { Ask(8, "Child's name", QuestionType.QuestionTypeEnum.Text, Said("Tom")), Ask(9, "Age", QuestionType.QuestionTypeEnum.Text, Said("7")) } });
            // The second row leaves Age without an answer, so that column shows the template's
            // no-answer text.
            children.Rows.Add(new RepeatingSectionRow { Children = { Ask(8, "Child's name", QuestionType.QuestionTypeEnum.Text, Said("Sue")), Ask(9, "Age", QuestionType.QuestionTypeEnum.Text) } });
            session.AddPage("Children", children);
            var contacts = new DatasourceQuestion { QuestionModel = { Id = 11, Text = "Contacts" } };
            // Each Values list holds one entry per record, and some entries contain '<', '>' or
            // '&', which need HTML encoding when shown.
            contacts.Answers.Add(new DatasourceAnswer { AnswerModel = { Name = "Name" }, Values = { "Bob Jones", "Cara <Lee>" } });
            contacts.Answers.Add(new DatasourceAnswer { AnswerModel = { Name = "Email" }, Values = { "bob@example.com", "cara@example.com" } });
            contacts.Answers.Add(new DatasourceAnswer { AnswerModel = { Name = "Phone" }, Values = { "555 0101", "555 0102 & 555 0103" } });
            session.AddPage("Summary", Ask(10, "Form summary", QuestionType.QuestionTypeEnum.CustomQuestion), contacts,
                Ask(12, "Contact cards", QuestionType.QuestionTypeEnum.CustomQuestion), Ask(13, "Broken cards", QuestionType.QuestionTypeEnum.CustomQuestion));
            return session;
        }

        static Question Ask(int id, string text, QuestionType.QuestionTypeEnum type, params Answer[] answers)
        {
            // Answers becomes a new list copied from the params array; when no answers are passed,
            // the question has none.
            return new Question { QuestionModel = { Id = id, Text = text, QuestionTypeID = type }, Answers = answers.ToList() };
        }

        static Answer Choice(string label, bool selected)
        {
            return new Answer { AnswerModel = { Name = label }, Value = label, IsSelected = selected };
        }

        static Answer Said(string value, string name = "Answer")
        {
            // The default name "Answer" has no #summary-group- marker, so such a question gets a
            // row of its own.
            return new Answer { AnswerModel = { Name = name }, Value = value };
        }
    }
}
