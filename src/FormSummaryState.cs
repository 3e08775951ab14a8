/*
 * Provides a state extension that writes a summary of the pages visited so far into an embedded
 * HTML shell. WriteHtml loads business-unit settings, turns validation checks off, limits the
 * summary to visited pages and drops page links. It then renders the screen summary and
 * substitutes it for the {{summaryui}} placeholder in the resource. The saving and page-change
 * hooks do nothing, and UseStandardSave returns true.
 */
using Intelledox.Extension.State;
using Intelledox.Model;
using Intelledox.QAWizard;
using System;
using System.IO;
using System.Reflection;

namespace InfinitiFormSummaryExtension
{
    class FormSummaryState : StateExtension
    {
        public override ExtensionIdentity ExtensionIdentity { get; protected set; } = new ExtensionIdentity
        {
            Id = new Guid("f539bfef-e17c-4a6f-a5fc-083a1f65d84b"),
            Name = "Form Summary State"
        };

        public override void AnswerFileSaving(StateProperties properties)
        {
            
        }

        public override void ChangingPage(StateProperties properties, PageChangeArguments direction)
        {
            
        }

        public override void WriteHtml(StateProperties properties, TextWriter writer)
        {
            var connSettings = new FormSummaryConnectorSettings(properties.Context.BusinessUnitGuid);
            // These three values are set after loading, so stored business-unit defaults cannot
            // change them here.
            connSettings.DisableValidationCheck = true;
            connSettings.VisitedPagesOnly = true;
            connSettings.IncludePageLinks = false;
            var summarizer = new FormHtmlSummarizer(properties.Context.Wizard, connSettings);
            var summary = summarizer.GenerateSummary(FormHtmlSummarizer.SummaryType.Screen);

            string htmlContent = string.Empty;
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "InfinitiFormSummaryExtension.FormSummaryStateUI.html";

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                htmlContent += reader.ReadToEnd();
            }
            // Every occurrence of the placeholder is replaced, and the summary HTML is inserted as
            // is, without encoding.
            htmlContent = htmlContent.Replace("{{summaryui}}", summary);

            writer.Write(htmlContent);
        }

        public override bool UseStandardSave(StateProperties properties)
        {
            return true;
        }
    }
}
