/*
 * Builds sessions, questions and answers the way the host loads a form, and saves default global
 * settings for a session. Question ids come from one static counter, so ids stay distinct across
 * every test in the run.
 */
using Intelledox.Controller;
using Intelledox.QAWizard;
using System;
using System.Linq;

namespace InfinitiFormSummaryExtension.Tests
{
    /// <summary>
    /// Builds small forms in the host stand-in, as the host loads them.
    /// </summary>
    static class Forms
    {
        /// <summary>
        /// It is incremented before use, so the first question gets Id 1.
        /// </summary>
        private static int _lastId;

        /// <summary>
        /// Tests use this base64 text both as image bytes and as a signature value.
        /// </summary>
        public const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

        public static WizardSession Session()
        {
            // Each session gets a new business unit guid, so settings saved for it do not carry
            // over between tests. A visited index of 99 counts every page as visited unless a test
            // lowers it.
            var session = new WizardSession { UserGuid = Guid.NewGuid(), BusinessUnitGuid = Guid.NewGuid(), SaveAnswerFileName = "Answers.xml", MaximumVisitedPageIndex = 99 };
            session.WizardModel.Name = "Sample form";
            session.WizardModel.BusinessUnitGuid = session.BusinessUnitGuid;
            return session;
        }

        /// <summary>
        /// Saves the global settings' defaults for the session's business unit, with the given
        /// template path, and reads them back.
        /// </summary>
        public static FormSummaryConnectorSettings Settings(WizardSession session, string templatePath = "")
        {
            // Every global setting is saved at its default except the template path. This must run
            // before anything builds settings for the business unit, because
            // FormSummaryConnectorSettings reads the saved values.
            ConnectorSettingsElementTypeController.SaveConnectorSettingsElementTypes(session.BusinessUnitGuid, FormSummaryConnectorSettings.GetGlobalSettingIdentity().Id,
                FormSummaryConnectorSettings.GetAvailableGlobalSettings().ToDictionary(s => s.Id, s => s.Name == "HTML template path" ? templatePath : s.DefaultValue));
            return new FormSummaryConnectorSettings(session.BusinessUnitGuid);
        }

        public static Question Ask(string text, QuestionType.QuestionTypeEnum type, params Answer[] answers)
        {
            return new Question { QuestionModel = { Id = ++_lastId, Text = text, QuestionTypeID = type }, Answers = answers.ToList() };
        }

        /// <summary>
        /// The default answer name "Answer" carries no summary marker; passing a name such as
        /// "X#summary-page-exclude" adds one.
        /// </summary>
        public static Question Ask(string text, string value, string name = "Answer")
        {
            return Ask(text, QuestionType.QuestionTypeEnum.Text, Said(value, name));
        }

        public static Answer Said(string value, string name = "Answer")
        {
            return new Answer { AnswerModel = { Name = name }, Value = value };
        }
    }
}
