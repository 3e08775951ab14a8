// Stand-in for the host form platform's running form (Intelledox.QAWizard). The host program is not
// rebuilt here: a session is a list of pages whose layout holds questions and repeating sections,
// with the answers the user gave, as the host would hand it to an extension.
using Intelledox.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Intelledox.QAWizard
{
    public class ExtensionIdentity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class AvailableInput
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int InstanceLimit { get; set; }
        public bool Required { get; set; }
    }

    public enum UnitsOfMeasure
    {
        Pixel
    }

    public class QuestionType
    {
        public enum QuestionTypeEnum
        {
            Text,
            Password,
            MultipleChoice,
            Image,
            Signature,
            DatasourceQuestion,
            CustomQuestion
        }
    }

    public class Variables
    {
        public Guid RunId { get; set; }
    }

    public class WizardFragment
    {
        public WizardSession WizardSession { get; set; }
        public WizardModel WizardModel { get; set; }
    }

    public class WizardSession
    {
        public WizardModel WizardModel { get; set; } = new WizardModel();
        public List<Page> Pages { get; } = new List<Page>();
        /// <summary>
        /// Zero-based position in Pages of the furthest page the user has reached.
        /// </summary>
        public int MaximumVisitedPageIndex { get; set; }
        public Guid UserGuid { get; set; }
        public Guid ProjectGuid { get; set; }
        public Guid BusinessUnitGuid { get; set; }
        public Variables Variables { get; } = new Variables();
        public int ProjectLog { get; set; }
        public string SaveAnswerFileName { get; set; }
        public List<Message> Messages { get; } = new List<Message>();

        /// <summary>
        /// Adds a page as the host does when it loads a form: each question on it is joined to
        /// this session.
        /// </summary>
        public Page AddPage(string name, params LayoutItem[] children)
        {
            var page = new Page { PageModel = new PageModel { Name = name }, Children = children.ToList() };
            foreach (var question in page.GetAllChildQuestions())
            {
                question.WizardFragment = new WizardFragment { WizardSession = this, WizardModel = WizardModel };
            }
            Pages.Add(page);
            return page;
        }

        public Question FindQuestion(string id)
        {
            return Pages.SelectMany(p => p.GetAllChildQuestions()).FirstOrDefault(q => q.QuestionModel.Id.ToString() == id);
        }
    }

    /// <summary>
    /// One item of a page's layout: a question or a repeating section.
    /// </summary>
    public abstract class LayoutItem
    {
        public bool IsVisible { get; set; } = true;
    }

    public class Page
    {
        public PageModel PageModel { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsValid { get; set; } = true;
        public List<LayoutItem> Children { get; set; }

        /// <summary>
        /// Every question on the page, those in repeating section rows included.
        /// </summary>
        public List<Question> GetAllChildQuestions()
        {
            return ChildQuestions(Children).ToList();
        }

        private static IEnumerable<Question> ChildQuestions(IEnumerable<LayoutItem> children)
        {
            foreach (var child in children)
            {
                if (child is RepeatingSection section)
                {
                    foreach (var question in section.Rows.SelectMany(r => ChildQuestions(r.Children))) yield return question;
                }
                else yield return (Question)child;
            }
        }
    }

    public class RepeatingSection : LayoutItem
    {
        public List<RepeatingSectionRow> Rows { get; set; } = new List<RepeatingSectionRow>();
    }

    public class RepeatingSectionRow
    {
        public List<LayoutItem> Children { get; set; } = new List<LayoutItem>();
    }

    public class Question : LayoutItem
    {
        public QuestionModel QuestionModel { get; set; } = new QuestionModel();
        public List<Answer> Answers { get; set; } = new List<Answer>();
        public List<string> Comments { get; set; } = new List<string>();
        public WizardFragment WizardFragment { get; set; }

        public Page FindPage()
        {
            return WizardFragment.WizardSession.Pages.FirstOrDefault(p => p.GetAllChildQuestions().Contains(this));
        }
    }

    public class Answer
    {
        public AnswerModel AnswerModel { get; set; } = new AnswerModel();
        /// <summary>
        /// The text given; a choice's label; an image's file name; a signature as base64.
        /// </summary>
        public string Value { get; set; }
        public bool IsSelected { get; set; }
        public byte[] ImageBinary { get; set; }
    }

    public class DatasourceQuestion : Question
    {
        public DatasourceQuestion()
        {
            QuestionModel.QuestionTypeID = QuestionType.QuestionTypeEnum.DatasourceQuestion;
        }
    }

    /// <summary>
    /// One column of a data source's result: its name is the answer name, one value a row.
    /// </summary>
    public class DatasourceAnswer : Answer
    {
        public List<object> Values { get; set; } = new List<object>();

        public IEnumerable<object> OutputValues(bool allRows)
        {
            return allRows ? Values : Values.Take(1);
        }
    }
}

namespace Intelledox.QAWizard.Design
{
    public enum ActionResultType
    {
        Success,
        Failure
    }
}
