// Stand-in for the host form platform's extension SDK (Intelledox.Extension): the base classes the
// host loads extensions through and the properties it hands them. The host program is not rebuilt
// here; the example program plays its part.
using Intelledox.QAWizard;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Intelledox.Extension
{
    public class GlobalSettingIdentity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class GlobalSetting
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool ObfuscateDisplay { get; set; }
        public int SortOrder { get; set; }
        public string DefaultValue { get; set; }
    }

    /// <summary>
    /// What the host hands an extension while a form runs.
    /// </summary>
    public class ExtensionContext
    {
        public Guid BusinessUnitGuid { get; set; }
        public WizardSession Wizard { get; set; }
        public Guid JobGuid { get; set; }
        public Guid UserGuid { get; set; }
    }
}

namespace Intelledox.Extension.CustomQuestion
{
    public enum CustomQuestionOutputType
    {
        Html
    }

    public class AvailableOutput
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public CustomQuestionOutputType OutputType { get; set; }
    }

    public class CustomQuestionProperties
    {
        public Question Question { get; set; }
        /// <summary>
        /// The question's inputs as the form designer set them, by input id.
        /// </summary>
        public Dictionary<Guid, string> Inputs { get; } = new Dictionary<Guid, string>();
        /// <summary>
        /// The question's attributes: its initialised inputs and the outputs it updates.
        /// </summary>
        public Dictionary<Guid, string> Attributes { get; } = new Dictionary<Guid, string>();

        /// <summary>
        /// An input converted to T; a blank or unconvertible input gives the default.
        /// </summary>
        public T GetInputValue<T>(Guid id, T defaultValue)
        {
            string value;
            if (!Inputs.TryGetValue(id, out value) || string.IsNullOrWhiteSpace(value)) return defaultValue;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        public string GetAttributeString(Guid id)
        {
            string value;
            Attributes.TryGetValue(id, out value);
            return value;
        }

        public void UpdateAttribute(Guid id, string value)
        {
            Attributes[id] = value;
        }
    }

    public abstract class CustomQuestionExtension
    {
        public abstract ExtensionIdentity ExtensionIdentity { get; protected set; }
        public virtual GlobalSettingIdentity GlobalSettingIdentity { get; protected set; }
        public abstract byte[] Icon16x16Png { get; }
        public abstract byte[] Icon48x48Png { get; }

        public abstract List<AvailableInput> GetAvailableInputs();

        public virtual List<AvailableOutput> GetAvailableOutputs()
        {
            return new List<AvailableOutput>();
        }

        public virtual List<GlobalSetting> GetAvailableGlobalSettings()
        {
            return new List<GlobalSetting>();
        }

        /// <summary>
        /// Copies each question input into the attribute of the same id.
        /// </summary>
        public virtual void InitialiseInputs(CustomQuestionProperties props)
        {
            foreach (var input in props.Inputs)
            {
                props.UpdateAttribute(input.Key, input.Value);
            }
        }

        public abstract void UpdateAttributes(string controlPrefix, NameValueCollection form, CustomQuestionProperties props);

        public abstract void WriteHtml(string controlPrefix, CustomQuestionProperties props, TextWriter writer);
    }
}

namespace Intelledox.Extension.State
{
    public class StateProperties
    {
        public ExtensionContext Context { get; set; }
    }

    public class PageChangeArguments
    {
    }

    public abstract class StateExtension
    {
        public abstract ExtensionIdentity ExtensionIdentity { get; protected set; }
        public abstract void AnswerFileSaving(StateProperties properties);
        public abstract void ChangingPage(StateProperties properties, PageChangeArguments direction);
        public abstract void WriteHtml(StateProperties properties, TextWriter writer);
        public abstract bool UseStandardSave(StateProperties properties);
    }
}

namespace Intelledox.Extension.Action
{
    public class ActionInput
    {
        public Guid ElementTypeId { get; set; }
        public string OutputValue { get; set; }
    }

    public class ActionProperties
    {
        public ExtensionContext Context { get; set; }
        public List<ActionInput> ActionInputs { get; } = new List<ActionInput>();
    }

    public class ActionResult
    {
        public Intelledox.QAWizard.Design.ActionResultType Result { get; set; }
    }

    public abstract class ActionConnector
    {
        public abstract ExtensionIdentity ExtensionIdentity { get; protected set; }
        public virtual GlobalSettingIdentity GlobalSettingIdentity { get; protected set; }
        public abstract List<AvailableInput> GetAvailableInputs();

        public virtual List<GlobalSetting> GetAvailableGlobalSettings()
        {
            return new List<GlobalSetting>();
        }

        public abstract Task<ActionResult> RunAsync(ActionProperties properties);
        public abstract bool SupportsRun();
        public abstract bool SupportsUI();
    }
}
