/*
 * Implements a custom question that renders a summary of the form it sits in and publishes that
 * summary as two HTML outputs. GetSummarizer is the shared path: it loads business-unit settings,
 * overlays any non-blank per-question inputs, excludes the question's own page and returns a
 * summarizer over the wizard session. UpdateAttributes stores screen and print renderings as
 * outputs. WriteHtml first checks the module license, then writes the screen rendering unless
 * display is suppressed. Inputs and outputs are matched through the Guids declared in the
 * Communication IDs region.
 */
using Intelledox.Extension;
using Intelledox.Extension.CustomQuestion;
using Intelledox.Model;
using Intelledox.QAWizard;
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

namespace InfinitiFormSummaryExtension
{
    public class FormSummaryQuestion : CustomQuestionExtension
    {
        #region Identities
        public override ExtensionIdentity ExtensionIdentity { get; protected set; } = new ExtensionIdentity
        {
            Id = new Guid("396e27c4-9bf8-493c-8f23-f51e4ad8d8b3"),
            Name = "Form Summary"
        };

        /// <summary>
        /// Shares the settings group identity with FormSummaryConnectorSettings, so this question's
        /// global settings are the ones that class loads.
        /// </summary>
        public override GlobalSettingIdentity GlobalSettingIdentity { get; protected set; } = FormSummaryConnectorSettings.GetGlobalSettingIdentity();
        #endregion

        public override byte[] Icon16x16Png => GetIcon("InfinitiFormSummaryExtension.FormSummaryIcon16.png");

        public override byte[] Icon48x48Png => GetIcon("InfinitiFormSummaryExtension.FormSummaryIcon48.png");

        #region Communication IDs
        /// <summary>
        /// Each input Guid is offered in GetAvailableInputs and read back in GetSummarizer. Each
        /// output Guid is offered in GetAvailableOutputs and written in UpdateAttributes, so a
        /// changed value must match in both places.
        /// </summary>
        private Guid _Input_IncludePageLinks = new Guid("e653ed30-7fb0-4d36-a7f1-9df2f1966ad8");
        private Guid _Input_IncludeAllChoices = new Guid("b0141364-8148-47d0-bf4f-42b089e0c4d6");
        private Guid _Input_ShowPasswordText = new Guid("892b600c-2a49-4197-b72b-ca9a9a8e5356");
        private Guid _Input_CollapsiblePages = new Guid("c0d801f8-b379-4dff-b05d-922fd171e583");
        private Guid _Input_ListSeparator = new Guid("1cbd16dc-79a0-47fd-8637-8e2bc8a5c3c0");
        private Guid _Input_ExcludePages = new Guid("4e4763ff-1477-4590-8b7d-cee7ae552e78");
        private Guid _Input_IncludeComments = new Guid("4fe2af1e-2418-4e32-8040-af831547184d");
        private Guid _Input_DisableValidationCheck = new Guid("06e016dc-3f27-419a-838c-9b1b01ac4bf7");
        private Guid _Input_SuppressDisplay = new Guid("cc79f4bd-ecb8-4c30-a6ac-87f5ba2d740a");
        private Guid _Output_HtmlSummary = new Guid("2e854743-e3c2-4dce-8cf1-1367f2f01709");
        private Guid _Output_PrintSummary = new Guid("9e5698eb-ec14-48ac-b1fa-d04b8426fa99");
        #endregion        

        public override List<GlobalSetting> GetAvailableGlobalSettings()
        {
            return FormSummaryConnectorSettings.GetAvailableGlobalSettings();
        }

        public override List<AvailableInput> GetAvailableInputs()
        {
            // Every input is optional and allowed once. The bracketed hints in the names show the
            // text GetSummarizer expects, with page names separated by '|'.
            return new List<AvailableInput>() {
                new AvailableInput() {Id=_Input_IncludePageLinks,Name="Include page links [true|false]", InstanceLimit=1, Required = false},
                new AvailableInput() {Id=_Input_IncludeAllChoices,Name="Include all multiple choice items [true|false]", InstanceLimit=1, Required = false},
                new AvailableInput() {Id=_Input_ShowPasswordText,Name="Show password text [true|false]", InstanceLimit=1, Required = false},
                new AvailableInput() {Id=_Input_CollapsiblePages,Name="Collapsible pages [true|false]", InstanceLimit=1, Required = false},
                new AvailableInput() {Id=_Input_ListSeparator,Name="List separator", InstanceLimit=1, Required = false},
                new AvailableInput() {Id=_Input_ExcludePages,Name="Exclude pages [name1|name2...]", InstanceLimit=1, Required = false},
                new AvailableInput() {Id=_Input_IncludeComments,Name="Include comments [true|false]", InstanceLimit=1, Required = false},
                new AvailableInput() {Id=_Input_DisableValidationCheck,Name="Disable Validation Check [true|false]", InstanceLimit=1, Required = false},
                new AvailableInput() {Id=_Input_SuppressDisplay,Name="Suppress Display [true|false]", InstanceLimit=1, Required = false}
            };
        }

        public override List<AvailableOutput> GetAvailableOutputs()
        {
            return new List<AvailableOutput>() {
                new AvailableOutput() {Id=_Output_HtmlSummary,Name="HTML Summary",OutputType=CustomQuestionOutputType.Html},
                new AvailableOutput() {Id=_Output_PrintSummary,Name="Print Summary",OutputType=CustomQuestionOutputType.Html}
            };
        }

        public override void InitialiseInputs(CustomQuestionProperties props)
        {
            base.InitialiseInputs(props);
        }

        /// <summary>
        /// Both outputs are regenerated on every call, and the suppressDisplay flag is not used
        /// here, so the outputs are filled even when on-screen display is suppressed.
        /// </summary>
        public override void UpdateAttributes(string controlPrefix, System.Collections.Specialized.NameValueCollection form, CustomQuestionProperties props)
        {
            var suppressDisplay = false;
            var summarizer = GetSummarizer(props, out suppressDisplay);
            props.UpdateAttribute(_Output_HtmlSummary, summarizer.GenerateSummary(FormHtmlSummarizer.SummaryType.Screen));
            props.UpdateAttribute(_Output_PrintSummary,summarizer.GenerateSummary(FormHtmlSummarizer.SummaryType.Print));
            
        }

        public override void WriteHtml(string controlPrefix, CustomQuestionProperties props, System.IO.TextWriter writer)
        {
            // The license is checked against the wizard model's business unit, while GetSummarizer
            // loads settings for the wizard session's business unit.
            if (!Intelledox.Controller.LicenseController.HasModule(props.Question.WizardFragment.WizardModel.BusinessUnitGuid, FormSummaryConnectorSettings.GetLicenseModuleKey()))
            {
                writer.Write("Form Summary Extension module license key not found.");
            }
            else
            {
                bool suppressDisplay = false;
                var summarizer = GetSummarizer(props, out suppressDisplay);
                // Suppression affects only this write; UpdateAttributes still produces both output
                // attributes.
                if (!suppressDisplay)
                {
                    writer.Write(summarizer.GenerateSummary(FormHtmlSummarizer.SummaryType.Screen));
                }
            }
        }
        
        private FormHtmlSummarizer GetSummarizer(CustomQuestionProperties props, out bool suppressDisplay)
        {
            // Business-unit defaults come first. Each input below overrides its field only when
            // the input text is not null or whitespace.
            var connSettings = new FormSummaryConnectorSettings(props.Question.WizardFragment.WizardSession.BusinessUnitGuid);
            // A non-blank value that is not a boolean makes TryParse store false, so an input of
            // "yes" turns the option off rather than keeping the default.
            if (!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_IncludePageLinks))) bool.TryParse(props.GetAttributeString(_Input_IncludePageLinks), out connSettings.IncludePageLinks);
            if (!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_IncludeAllChoices))) bool.TryParse(props.GetAttributeString(_Input_IncludeAllChoices), out connSettings.IncludeAllChoices);
            if (!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_ShowPasswordText))) bool.TryParse(props.GetAttributeString(_Input_ShowPasswordText), out connSettings.ShowPasswordText);
            if (!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_CollapsiblePages))) bool.TryParse(props.GetAttributeString(_Input_CollapsiblePages), out connSettings.CollapsiblePages);
            if (!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_ListSeparator))) connSettings.ListSeparator = props.GetAttributeString(_Input_ListSeparator);
            // Page names are appended to any existing exclusions, split on '|' with empty parts
            // dropped; for example "Intro||Review|" adds Intro and Review.
            if (!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_ExcludePages))) connSettings.ExcludePages.AddRange(props.GetAttributeString(_Input_ExcludePages).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            if (!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_IncludeComments))) bool.TryParse(props.GetAttributeString(_Input_IncludeComments), out connSettings.IncludeComments);
            if(!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_DisableValidationCheck))) bool.TryParse(props.GetAttributeString(_Input_DisableValidationCheck), out connSettings.DisableValidationCheck);
            if(!string.IsNullOrWhiteSpace(props.GetAttributeString(_Input_SuppressDisplay))) bool.TryParse(props.GetAttributeString(_Input_SuppressDisplay), out connSettings.SuppressDisplay);
            // Copied out after all overrides so WriteHtml can decide whether to write without
            // holding the settings object.
            suppressDisplay = connSettings.SuppressDisplay;
            var page = props.Question.FindPage();
            // The page holding this question is always excluded, so the summary does not list its
            // own page. The Contains check stops the name being added twice when the input already
            // named it.
            if (!connSettings.ExcludePages.Contains(page.PageModel.Name)) connSettings.ExcludePages.Add(page.PageModel.Name);
            return new FormHtmlSummarizer(props.Question.WizardFragment.WizardSession, connSettings);
        }

        /// <summary>
        /// Same loading rules as FormSummaryConnectorSettings.GetIcon.
        /// </summary>
        private byte[] GetIcon(string iconFilename)
        {
     
            byte[] iconArray = null;
            var iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(iconFilename);
            try
            {
                iconArray = new byte[Convert.ToInt32(iconStream.Length)];
                iconStream.Read(iconArray, 0, Convert.ToInt32(iconStream.Length));
            }
            catch(Exception)
            {
            }
            finally
            {
                iconStream.Close();
            }
            return iconArray;
        }
    }
}
