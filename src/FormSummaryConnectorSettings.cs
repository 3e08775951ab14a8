/*
 * Holds the options that drive a form summary. Field initializers seed them, and building an
 * instance overwrites some of them from the business unit's stored global settings. The
 * constructor fetches the settings group keyed by _SettingsType and copies four boolean defaults
 * and three text values into the public fields, which callers then adjust for their own use.
 * GetAvailableGlobalSettings declares those same settings by the same Guids with their default
 * text, so the declared list and the loader must stay in step. Static helpers also expose the
 * license module key and load embedded icon bytes.
 */
using System;
using System.Collections.Generic;
using Intelledox.Controller;
using Intelledox.Model;
using Intelledox.Extension;

namespace InfinitiFormSummaryExtension
{
    public class FormSummaryConnectorSettings
    {
        public enum OutputFormatType { Pdf = 0, Docx = 1, Doc = 2, Html = 3 };
        /// <summary>
        /// Returned by GetLicenseModuleKey and checked against the business unit's licensed modules
        /// before the summary question renders.
        /// </summary>
        private static string _licenseModuleKey = "9001";

        /// <summary>
        /// These are public mutable fields that the summary question and state extension overwrite
        /// after construction. Fields that GetConnectorSettings does not load, such as the email
        /// and page-number options, keep these initial values.
        /// </summary>
        public bool GenerateOutputDocument = true;
        public bool DisplayOnFinishPage = false;
        public string OutputFilename = string.Empty;
        public OutputFormatType OutputFormat = OutputFormatType.Pdf;
        public bool EmailSummary = false;
        public List<string> EmailTo = new List<string>();
        public string EmailFrom = string.Empty;
        public string EmailSubject = string.Empty;
        public string EmailBody = string.Empty;
        public bool IncludePageLinks = true;
        public bool IncludeAllChoices = false;
        public bool ShowPasswordText = false;
        public bool CollapsiblePages = false;
        public string ListSeparator = string.Empty;
        public string PrintListSeparator = string.Empty;

        public List<string> ExcludePages = new List<string>();
        public Dictionary<string, string> CustomTemplateValues = new Dictionary<string, string>();
        /// <summary>
        /// The constructor overwrites this with the stored setting, so the initializer value does
        /// not survive construction.
        /// </summary>
        public string HtmlTemplatePath = "SummaryTemplate";
        public string PageNumberFormat = string.Empty;
        public string PageNumberTemplate = string.Empty;
        public bool IncludeComments = false;
        public string RestrictToSummaryId = string.Empty;
        public bool DisableValidationCheck = false;
        public bool VisitedPagesOnly = false;
        public bool SuppressDisplay = false;
        
        public FormSummaryConnectorSettings(Guid businessUnitGuid)
        {
            GetConnectorSettings(businessUnitGuid);
        }

        public static string GetLicenseModuleKey()
        {
            return _licenseModuleKey;
        }

        private void GetConnectorSettings(Guid businessUnitGuid)
        {
            // Settings are fetched by business unit and settings-group Guid, then indexed by each
            // setting's own Guid; every element value comes back as text.
            var connSettings = ConnectorSettingsElementTypeController.GetConnectorSettingsElementTypes(businessUnitGuid, _SettingsType);
            IncludePageLinks = false;
            IncludeAllChoices = false;
            ShowPasswordText = false;
            CollapsiblePages = false;
            // bool.TryParse writes false to the field when the text is not a boolean, so a stored
            // value such as "yes" gives false rather than the field's initializer.
            bool.TryParse(connSettings[_Setting_DefaultIncludePageLinks].ElementValue, out IncludePageLinks);
            bool.TryParse(connSettings[_Setting_DefaultIncludeAllChoices].ElementValue, out IncludeAllChoices);
            bool.TryParse(connSettings[_Setting_DefaultShowPasswordText].ElementValue, out ShowPasswordText);
            bool.TryParse(connSettings[_Setting_DefaultCollapsiblePages].ElementValue, out CollapsiblePages);
            // The three text settings are copied exactly as stored, with no trimming or decoding.
            HtmlTemplatePath = connSettings[_Setting_HtmlTemplatePath].ElementValue;
            ListSeparator = connSettings[_Setting_DefaultListSeparator].ElementValue;
            PrintListSeparator = connSettings[_Setting_DefaultPrintListSeparator].ElementValue;
        }

        /// <summary>
        /// Identifies the settings group: the loader fetches with it and GetGlobalSettingIdentity
        /// publishes it, so both refer to the same stored group. Each Guid below keys one setting
        /// within that group.
        /// </summary>
        private static Guid _SettingsType = new Guid("c0f43905-51fb-4f71-9c86-a54ddf1df348");
        private static Guid _Setting_DefaultIncludePageLinks = new Guid("59ec746f-3e86-420f-9f71-6e70cc5cf78b");
        private static Guid _Setting_DefaultIncludeAllChoices = new Guid("8e3dbae9-4c7c-4439-ac35-49927b69c582");
        private static Guid _Setting_DefaultShowPasswordText = new Guid("eca63cff-229e-4576-b237-0add2373dacb");
        private static Guid _Setting_HtmlTemplatePath = new Guid("8a5f6d56-5d9c-4858-a417-fdc10c1d090b");
        private static Guid _Setting_DefaultCollapsiblePages = new Guid("0cb569c5-c85c-44e6-9b4a-35de798d57e5");
        private static Guid _Setting_DefaultListSeparator = new Guid("c980a7a9-77c6-4a19-99ab-46d3542743bb");
        private static Guid _Setting_DefaultPrintListSeparator = new Guid("cc51f512-125c-4ebb-b26c-a4aa3dd2a6a7");
        
        public static GlobalSettingIdentity GetGlobalSettingIdentity()
        {
            return new GlobalSettingIdentity { Id = _SettingsType, Name = "Infiniti Form Summary Extension" };
        }

        /// <summary>
        /// Declares each editable setting with its display name, sort order and default text, which
        /// the loader later reads back. The boolean defaults must be text that bool.TryParse
        /// accepts, otherwise the loaded field becomes false.
        /// </summary>
        public static System.Collections.Generic.List<GlobalSetting> GetAvailableGlobalSettings()
        {
            return new System.Collections.Generic.List<GlobalSetting>() {
                new GlobalSetting() {Id=_Setting_HtmlTemplatePath,Name="HTML template path",  ObfuscateDisplay = false, SortOrder = 0, DefaultValue = "SummaryTemplate"},
                new GlobalSetting() {Id=_Setting_DefaultIncludePageLinks,Name="Default include page links [true|false]" , ObfuscateDisplay = false, SortOrder = 1, DefaultValue = "true"},
                new GlobalSetting() {Id=_Setting_DefaultIncludeAllChoices,Name="Default all multiple choice items [true|false]",  ObfuscateDisplay = false, SortOrder = 2, DefaultValue = "false"},
                new GlobalSetting() {Id=_Setting_DefaultShowPasswordText,Name="Default show password text [true|false]" , ObfuscateDisplay = false, SortOrder = 3, DefaultValue = "true"},
                new GlobalSetting() {Id=_Setting_DefaultCollapsiblePages,Name="Default collapsible pages [true|false]" , ObfuscateDisplay = false, SortOrder = 4, DefaultValue = "false"},
                new GlobalSetting() {Id=_Setting_DefaultListSeparator,Name="Default list separator", ObfuscateDisplay = false, SortOrder = 5, DefaultValue = "&#32;"},
                new GlobalSetting() {Id=_Setting_DefaultPrintListSeparator,Name="Default print list separator", ObfuscateDisplay = false, SortOrder = 6, DefaultValue = ", "}
             };
        }

        /// <summary>
        /// Reads a named embedded resource into a byte array sized from the stream's length. Any
        /// exception while sizing or reading is swallowed, so the result is null if the array was
        /// never allocated. The stream is closed in finally either way.
        /// </summary>
        public static byte[] GetIcon(string iconFilename)
        {
            byte[] iconArray = null;
            var iconStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(iconFilename);
            try
            {
                iconArray = new byte[Convert.ToInt32(iconStream.Length)];
                iconStream.Read(iconArray, 0, Convert.ToInt32(iconStream.Length));
            }
            catch (Exception)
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
