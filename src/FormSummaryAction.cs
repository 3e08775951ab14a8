/*
 * Implements an Intelledox action that turns the running form into a summary document, stores it
 * against the job and can email it. GetAvailableInputs advertises the inputs under fixed Guids. At
 * run time, RunAsync checks the business unit's licence and calls CreateSummaryDocumentAsync. That
 * method takes global defaults, overrides them with the inputs, renders the print summary HTML
 * with FormHtmlSummarizer and, unless Html output is chosen, converts it with Aspose.Words. Any
 * exception, a missing licence included, becomes an error message on the wizard and a Failure
 * result instead of propagating.
 */
using Intelledox.Controller;
using Intelledox.Extension.Action;
using Intelledox.QAWizard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace InfinitiFormSummaryExtension
{
    class FormSummaryAction : ActionConnector
    {
        /// <summary>
        /// The fixed Id is what the platform identifies this action by.
        /// </summary>
        public override ExtensionIdentity ExtensionIdentity { get; protected set; } =
            new ExtensionIdentity()
            {
                Id = new Guid("396d69cb-a832-4595-b5da-a2c5fbb4361c"),
                Name = "Infiniti Form Summary",
            };

        /// <summary>
        /// Takes the global setting identity from the settings class, which also supplies the
        /// global setting list below.
        /// </summary>
        public override Intelledox.Extension.GlobalSettingIdentity GlobalSettingIdentity { get; protected set; }
            = FormSummaryConnectorSettings.GetGlobalSettingIdentity();

        /// <summary>
        /// Each attribute Guid ties a designer input to one setting: GetAvailableInputs advertises
        /// it, and GetActionSettings matches each ActionInput's ElementTypeId against it.
        /// </summary>
        private readonly Guid _attribute_IncludeAllChoices = new Guid("49dcb000-c99f-402a-b395-140ebe9eb634");
        private readonly Guid _attribute_ShowPasswordText = new Guid("428e1fa3-1ac8-421c-adeb-828ff839860a");
        private readonly Guid _attribute_ListSeparator = new Guid("84331c89-5ffa-426b-930d-753ed6a878d9");
        private readonly Guid _attribute_ExcludePages = new Guid("62c4827f-8ee6-455f-8d7e-3730919dc8b7");
        private readonly Guid _attribute_OutputFormat = new Guid("75b4a254-5885-4a5f-8a14-395b4405a49d");
        private readonly Guid _attribute_OutputFilename = new Guid("742750b1-84d0-4883-9441-d95d14bc59b9");
        private readonly Guid _attribute_SendEmail = new Guid("261f459c-844c-4a6b-a32b-f3d24b706b7d");
        private readonly Guid _attribute_EmailTo = new Guid("eb950650-5f96-4e31-9ab8-fd440aa4aed5");
        private readonly Guid _attribute_EmailSubject = new Guid("308efc96-bfc5-44bf-8b66-67463bdc85bd");
        private readonly Guid _attribute_EmailFrom = new Guid("9ba0378a-a030-45b1-9e39-d9e60403febf");
        private readonly Guid _attribute_EmailBody = new Guid("f034160b-1fb6-4516-8bf3-bce9344c4c74");
        private readonly Guid _attribute_CustomTemplateValue = new Guid("bb353545-2831-48b8-b89a-c28deffabd64");
        private readonly Guid _attribute_PageNumberTemplate = new Guid("e5d27496-3fd8-4e37-a3fe-f7e907dbd2d5");
        private readonly Guid _attribute_PageNumberFormat = new Guid("3184c2f5-ca44-4e71-b858-7f160454d704");
        private readonly Guid _attribute_IncludeComments = new Guid("1bee2d54-7708-4ced-b5c0-b1385a7f3cab");

        /// <summary>
        /// Fifteen inputs, all optional. EmailTo and Custom Template Value are the only ones with
        /// InstanceLimit 0, and GetActionSettings adds up their values across instances instead of
        /// overwriting them.
        /// </summary>
        public override List<AvailableInput> GetAvailableInputs()
        {
            return
             new List<AvailableInput>()
            {
                new AvailableInput()
                {
                    Id = _attribute_IncludeAllChoices,
                    Name = "Include all multiple choice items [true|false]",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_ShowPasswordText,
                    Name = "Show password text [true|false]",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_ListSeparator,
                    Name = "List separator",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_ExcludePages,
                    Name = "Exclude pages [name1|name2]",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_OutputFormat,
                    Name = "Output format [Pdf|Doc|Docx|Html]",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_OutputFilename,
                    Name = "Output filename",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_SendEmail,
                    Name = "Email Summary [true|false]",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_EmailTo,
                    Name = "Email To",
                    InstanceLimit = 0,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_EmailFrom,
                    Name = "Email From",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_EmailSubject,
                    Name = "Email Subject",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_EmailBody,
                    Name = "Email Body",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_CustomTemplateValue,
                    Name = "Custom Template Value",
                    InstanceLimit = 0,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_PageNumberTemplate,
                    Name = "Page Number Template",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_PageNumberFormat,
                    Name = "Page Number Format",
                    InstanceLimit = 1,
                    Required = false
                },
                new AvailableInput()
                {
                    Id = _attribute_IncludeComments,
                    Name = "Include comments [true|false]",
                    InstanceLimit = 1,
                    Required = false
                },
            };
        }

        /// <summary>
        /// Uses the same global setting list that FormSummaryConnectorSettings reads its defaults
        /// from.
        /// </summary>
        public override List<Intelledox.Extension.GlobalSetting> GetAvailableGlobalSettings()
        {
            return FormSummaryConnectorSettings.GetAvailableGlobalSettings();
        }

        /// <summary>
        /// Never throws: the result starts as Success, and any exception from the licence check or
        /// the document work is logged to the wizard and returned as Failure.
        /// </summary>
        public override async System.Threading.Tasks.Task<ActionResult> RunAsync(ActionProperties properties)
        {
            var result = new ActionResult()
            {
                Result = Intelledox.QAWizard.Design.ActionResultType.Success
            };

            try
            {
                // The licence is checked per business unit before any settings are read or files
                // produced.
                if (!Intelledox.Controller.LicenseController.HasModule(properties.Context.BusinessUnitGuid,
                    FormSummaryConnectorSettings.GetLicenseModuleKey()))
                {
                    throw new ApplicationException(
                        "Form Summary Extension module license key not found.");
                }

                await CreateSummaryDocumentAsync(properties);

                result.Result = Intelledox.QAWizard.Design.ActionResultType.Success;
            }
            catch (Exception ex)
            {
                LogError(ex, properties.Context.Wizard);
                result.Result = Intelledox.QAWizard.Design.ActionResultType.Failure;
            }

            return result;
        }

        /// <summary>
        /// The action's work behind the licence check: renders, stores and emails the summary
        /// document.
        /// </summary>
        internal async System.Threading.Tasks.Task CreateSummaryDocumentAsync(ActionProperties properties)
        {
            // Settings are built fresh on each run from the global defaults and this run's inputs.
            // When GenerateOutputDocument is off, nothing is produced and the action still
            // succeeds.
            var settings = GetActionSettings(properties);

            if (settings.GenerateOutputDocument)
            {
                // Page links are switched off on this run's settings object, so every page in the
                // stored document gets an empty {{pagelink}}.
                settings.IncludePageLinks = false;
                var formSummarizer = new FormHtmlSummarizer(properties.Context.Wizard, settings);
                // The print template set is used, which also makes the List separator input,
                // stored as PrintListSeparator, the separator that applies.
                var summaryOutputHtml = formSummarizer.GenerateSummary(FormHtmlSummarizer.SummaryType.Print);

                // The format's enum name gives both the file extension and the Aspose format: Docx
                // becomes ".docx" here and SaveFormat.Docx below.
                var formatName = Enum.GetName(typeof(FormSummaryConnectorSettings.OutputFormatType), settings.OutputFormat);
                var fileextension = "." + formatName.ToLower();

                // Without an OutputFilename, the wizard's answer file name is used. Any extension
                // is stripped, so "Report.pdf" becomes "Report", and the format's extension
                // travels separately.
                if (string.IsNullOrWhiteSpace(settings.OutputFilename)) settings.OutputFilename = properties.Context.Wizard.SaveAnswerFileName;
                settings.OutputFilename = Path.GetFileNameWithoutExtension(settings.OutputFilename);

                // One stream holds the document for both InsertAsync and the email attachment.
                var docstream = new MemoryStream();

                if (settings.OutputFormat == FormSummaryConnectorSettings.OutputFormatType.Html)
                {
                    // Disposing this writer would also close docstream, which is still read
                    // further on; the writer's default encoding is UTF-8.
                    StreamWriter writer = new StreamWriter(docstream);
                    await writer.WriteAsync(summaryOutputHtml);
                    await writer.FlushAsync();
                    docstream.Position = 0;
                }
                else
                {
                    // Pdf, Doc and Docx are parsed by name into the Aspose SaveFormat members of
                    // the same names.
                    Aspose.Words.SaveFormat targetFormat = Aspose.Words.SaveFormat.Pdf;
                    Enum.TryParse(formatName, out targetFormat);

                    var builder = new Aspose.Words.DocumentBuilder();
                    builder.Document = new Aspose.Words.Document();
                    // The print summary HTML is imported into a new, empty document.
                    builder.InsertHtml(summaryOutputHtml);

                    // A footer is added only when there is a Page Number Template. It starts as
                    // dark gray Arial at 10 points, and Page Number Format entries then override
                    // those values.
                    if (!string.IsNullOrEmpty(settings.PageNumberTemplate))
                    {
                        builder.MoveToHeaderFooter(Aspose.Words.HeaderFooterType.FooterPrimary);
                        builder.Font.Color = System.Drawing.Color.DarkGray;
                        builder.Font.Name = "Arial";
                        builder.Font.Size = 10;

                        if (!string.IsNullOrEmpty(settings.PageNumberFormat))
                        {
                            // The format is a list of name:value pairs separated by semicolons,
                            // with trailing semicolons trimmed; "font:Arial;size:8;align:right;"
                            // sets the font, size and alignment. Names ignore case, unknown names
                            // are skipped, and values may contain colons. An entry with no colon
                            // makes the [1] index throw, and a non-numeric size makes double.Parse
                            // throw; either fails the action.
                            foreach (var formatComponent in settings.PageNumberFormat.TrimEnd(';').Split(';'))
                            {
                                var formatCompName = formatComponent.Split(new char[] { ':' }, 2)[0].Trim();
                                var formatCompVal = formatComponent.Split(new char[] { ':' }, 2)[1].Trim();

                                switch (formatCompName.ToLower())
                                {
                                    case "font":
                                        builder.Font.Name = formatCompVal;
                                        break;
                                    case "size":
                                        builder.Font.Size = double.Parse(formatCompVal);
                                        break;
                                    case "color":
                                        // Takes a System.Drawing colour name such as Red or
                                        // DarkBlue.
                                        builder.Font.Color = System.Drawing.Color.FromName(formatCompVal);
                                        break;
                                    case "align":
                                        // Accepts right, left, centre or center in any case; any
                                        // other value keeps the current alignment.
                                        if (formatCompVal.Equals("right", StringComparison.OrdinalIgnoreCase))
                                        {
                                            builder.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Right;
                                        }
                                        else if (formatCompVal.Equals("left", StringComparison.OrdinalIgnoreCase)) builder.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Left;
                                        else if (formatCompVal.Equals("centre", StringComparison.OrdinalIgnoreCase)) builder.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Center;
                                        else if (formatCompVal.Equals("center", StringComparison.OrdinalIgnoreCase)) builder.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Center;

                                        break;
                                }
                            }
                        }

                        // The template is split on single spaces and written back with one space
                        // between parts, so "Page {{page}} of {{numpages}}" writes "Page", a PAGE
                        // field, "of" and a NUMPAGES field. Only whole space-separated parts are
                        // matched, so "{{page}}/{{numpages}}" is written as literal text.
                        int componentIndex = 0;
                        foreach (var pageNumComponent in settings.PageNumberTemplate.Split(' '))
                        {
                            if (componentIndex > 0) builder.Write(" ");

                            if (pageNumComponent.Equals("{{page}}", StringComparison.OrdinalIgnoreCase))
                                builder.InsertField(Aspose.Words.Fields.FieldType.FieldPage, true);
                            else if (pageNumComponent.Equals("{{numpages}}", StringComparison.OrdinalIgnoreCase))
                                builder.InsertField(Aspose.Words.Fields.FieldType.FieldNumPages, true);
                            else builder.Write(pageNumComponent);

                            componentIndex++;
                        }
                    }

                    // Saved in the chosen format, then rewound so InsertAsync reads from the
                    // start.
                    builder.Document.Save(docstream, targetFormat);
                    docstream.Position = 0;
                }

                // Stores the document under a new Guid against the run's job and user, with the
                // stripped file name, its extension and a UTC timestamp.
                await DocumentController.InsertAsync(
                    Guid.NewGuid(),
                    fileextension,
                    properties.Context.JobGuid,
                    properties.Context.UserGuid,
                    settings.OutputFilename,
                    DateTime.UtcNow,
                    docstream,
                    Guid.Empty,
                    false,
                    string.Empty,
                    false,
                    true
                );

                // Email is sent only when the Email Summary input is true. The stream is rewound
                // again, so the attachment reads the whole document whatever position InsertAsync
                // left it at.
                if (settings.EmailSummary)
                {
                    docstream.Position = 0;
                    // The attachment name is the stored name plus the format extension, such as
                    // "Report.pdf".
                    List<Attachment> attachments = new List<Attachment>() { new Attachment(docstream, settings.OutputFilename + fileextension) };

                    // Every EmailTo entry becomes a recipient, and EmailFrom is passed in two
                    // argument positions.
                    EmailHelper.SendEmail(string.Empty, Guid.NewGuid(), settings.EmailSubject, 
                        settings.EmailTo.ToArray(), null, null
                        , settings.EmailFrom, string.Empty
                        , settings.EmailBody, settings.EmailFrom, null, attachments,
                        properties.Context.BusinessUnitGuid,
                        properties.Context.Wizard.ProjectGuid);
                }
            }
        }

        /// <summary>
        /// Starts from the business unit's global defaults and lets each recognised action input
        /// override or add to them; inputs with any other ElementTypeId are ignored.
        /// </summary>
        private FormSummaryConnectorSettings GetActionSettings(ActionProperties properties)
        {
            // Load default settings for the settings here
            var output = new FormSummaryConnectorSettings(properties.Context.BusinessUnitGuid);

            // The true/false inputs use bool.TryParse, which ignores case but writes false for any
            // text it cannot parse, so an invalid value turns a setting off even when its default
            // was on. For the single-value settings, a later input overwrites an earlier one.
            foreach (var actionInput in properties.ActionInputs)
            {
                // Output format is matched ignoring case, so "pdf" and "DOCX" both parse; a failed
                // parse is reported as an information message, not an error.
                if (actionInput.ElementTypeId == _attribute_OutputFormat)
                {
                    // Look up the output format
                    if (!System.Enum.TryParse(actionInput.OutputValue, true, out output.OutputFormat))
                    {
                        LogMessage("Invalid value for setting [Output format]. Using default 'Pdf'.", properties.Context.Wizard);
                    }
                }
                else if (actionInput.ElementTypeId == _attribute_OutputFilename)
                    output.OutputFilename = actionInput.OutputValue;
                else if (actionInput.ElementTypeId == _attribute_IncludeAllChoices)
                    bool.TryParse(actionInput.OutputValue, out output.IncludeAllChoices);
                else if (actionInput.ElementTypeId == _attribute_ShowPasswordText)
                    bool.TryParse(actionInput.OutputValue, out output.ShowPasswordText);
                else if (actionInput.ElementTypeId == _attribute_ListSeparator)
                    output.PrintListSeparator = actionInput.OutputValue;
                else if (actionInput.ElementTypeId == _attribute_ExcludePages)
                {
                    // Page names are split on '|' with empty entries dropped, then appended to the
                    // defaults: "Intro||Terms" adds Intro and Terms.
                    if (!string.IsNullOrWhiteSpace(actionInput.OutputValue))
                    {
                        output.ExcludePages.AddRange(actionInput.OutputValue.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries));
                    }
                }
                else if (actionInput.ElementTypeId == _attribute_SendEmail)
                    bool.TryParse(actionInput.OutputValue, out output.EmailSummary);
                else if (actionInput.ElementTypeId == _attribute_EmailTo)
                {
                    // Addresses are split on ';' and trimmed, and every EmailTo instance adds to
                    // the same list; a trailing ';' adds an empty entry.
                    foreach (var emailAddress in actionInput.OutputValue.Split(';'))
                    {
                        output.EmailTo.Add(emailAddress.Trim());
                    }
                }
                else if (actionInput.ElementTypeId == _attribute_EmailFrom)
                    output.EmailFrom = actionInput.OutputValue;
                else if (actionInput.ElementTypeId == _attribute_EmailSubject)
                    output.EmailSubject = actionInput.OutputValue;
                else if (actionInput.ElementTypeId == _attribute_EmailBody)
                    output.EmailBody = actionInput.OutputValue;
                else if (actionInput.ElementTypeId == _attribute_CustomTemplateValue)
                {
                    // Each value is split at its first '=', so "ref=a=b" gives key "ref" and value
                    // "a=b". Both parts are trimmed, and GenerateSummary wraps the key in braces.
                    // A value with no '=' makes the [1] index throw, which fails the run.
                    var templateKey = actionInput.OutputValue.Split(new char[] { '=' }, 2)[0].Trim();
                    var templateValue = actionInput.OutputValue.Split(new char[] { '=' }, 2)[1].Trim();
                    output.CustomTemplateValues.Add(templateKey, templateValue);
                }
                else if (actionInput.ElementTypeId == _attribute_PageNumberTemplate)
                    output.PageNumberTemplate = actionInput.OutputValue;
                else if (actionInput.ElementTypeId == _attribute_PageNumberFormat)
                    output.PageNumberFormat = actionInput.OutputValue;
                else if (actionInput.ElementTypeId == _attribute_IncludeComments)
                    bool.TryParse(actionInput.OutputValue, out output.IncludeComments);
            }

            return output;
        }

        /// <summary>
        /// Adds a message tagged "Form Summary Connector" to the wizard's message list, at
        /// Information level unless another level is given.
        /// </summary>
        private void LogMessage(string message, WizardSession wizard, Intelledox.Model.MessageLevel level = Intelledox.Model.MessageLevel.Information)
        {
            wizard.Messages.Add(new Intelledox.Model.Message(message, level, "Form Summary Connector"));
        }

        /// <summary>
        /// Only the exception's message is recorded, at Error level.
        /// </summary>
        private void LogError(Exception ex, WizardSession wizard)
        {
            LogMessage(ex.Message, wizard, Intelledox.Model.MessageLevel.Error);
        }

        /// <summary>
        /// Runs as an action but offers no UI of its own.
        /// </summary>
        public override bool SupportsRun()
        {
            return true;
        }

        public override bool SupportsUI()
        {
            return false;
        }
    }
}
