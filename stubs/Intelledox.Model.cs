// Stand-in for the host form platform's model classes (Intelledox.Model). The host program is not
// rebuilt here: these hold only what the extensions read, set by the host (or the example) when it
// loads a form.
using System;

namespace Intelledox.Model
{
    public class WizardModel
    {
        public string Name { get; set; }
        public Guid BusinessUnitGuid { get; set; }
    }

    public class PageModel
    {
        public string Name { get; set; }
    }

    public class QuestionModel
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public Intelledox.QAWizard.QuestionType.QuestionTypeEnum QuestionTypeID { get; set; }
    }

    public class AnswerModel
    {
        /// <summary>
        /// The designer's name for the answer; "#summary-…" markers are suffixes of it.
        /// </summary>
        public string Name { get; set; }
        public ImageSettings ImageSettings { get; set; }
    }

    public class ImageSettings
    {
        public Intelledox.QAWizard.UnitsOfMeasure UnitOfMeasure { get; set; }
        public double MaxHeight { get; set; }
        public double MaxWidth { get; set; }
    }

    public enum MessageLevel
    {
        Information,
        Error
    }

    public class Message
    {
        public Message(string text, MessageLevel level, string source)
        {
            Text = text;
            Level = level;
            Source = source;
        }

        public string Text { get; }
        public MessageLevel Level { get; }
        public string Source { get; }
    }
}
