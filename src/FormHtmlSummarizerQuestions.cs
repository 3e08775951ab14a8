/*
 * Turns a page's layout items into summary HTML by filling tokens such as {{questiontext}} and
 * {{questionanswer}} in the fragments of a SummaryTemplate. SummarizeLayoutChildren walks the
 * items. It passes repeating sections to SummarizeRepeatingSection, which calls it back for each
 * row with inRepeatingRow set, and gets each question's answer HTML from SummarizeAnswer.
 * Questions that carry a group marker are not written directly. SummarizeGroupedQuestion stores
 * their answers in the shared _summaryGroups dictionary and emits only a placeholder for the
 * group's first question, so the output holds {{group-ID-label}} and {{group-ID-value}} tokens in
 * place of that row. The shared _summarySettings and _listSeparator decide choices, comments,
 * password masking and joining.
 */
using Intelledox.QAWizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace InfinitiFormSummaryExtension
{
    public partial class FormHtmlSummarizer
    {
        /// <summary>
        /// This is matched with Contains, so the marker may follow any text in an answer name, as
        /// in "Street#summary-group-address".
        /// </summary>
        private const string GroupMarker = "#summary-group-";

        /// <summary>
        /// Renders one level of a page's layout. Inside a repeating section row each question is a
        /// column value; elsewhere it is a question row, or joins its group's row. Questions that
        /// are not visible are left out.
        /// </summary>
        private string SummarizeLayoutChildren(List<LayoutItem> children, SummaryTemplate summaryTemplate, bool inRepeatingRow)
        {
            var output = string.Empty;
            foreach (var child in children)
            {
                // A hidden repeating section is skipped whole, with all its rows.
                if (!child.IsVisible) continue;

                var section = child as RepeatingSection;
                if (section != null)
                {
                    output += SummarizeRepeatingSection(section, summaryTemplate);
                    continue;
                }

                // Any item that is neither a repeating section nor a question throws
                // InvalidCastException here.
                var question = (Question)child;
                var answer = SummarizeAnswer(question, summaryTemplate);

                if (inRepeatingRow)
                {
                    // Inside a row, group markers and comments are not used, and an empty answer
                    // becomes QuestionNoAnswer.
                    var columnValue = summaryTemplate.RepeatingSectionQuestionValue.Replace("{{questionanswer}}", string.IsNullOrEmpty(answer) ? summaryTemplate.QuestionNoAnswer : answer);
                    output += summaryTemplate.RepeatingSectionColumn.Replace("{{columnvalue}}", columnValue);
                    continue;
                }

                // Only the first answer name holding the marker counts; when no name holds it the
                // result is null and the question gets its own row.
                var groupName = question.Answers.Select(a => a.AnswerModel.Name).FirstOrDefault(n => n.Contains(GroupMarker));
                if (groupName != null)
                {
                    output += SummarizeGroupedQuestion(question, groupName, answer, summaryTemplate);
                    continue;
                }

                // The answer is inserted last so tokens inside it are not replaced.
                output += summaryTemplate.Question.Replace("{{questiontext}}", WebUtility.HtmlEncode(question.QuestionModel.Text))
                    .Replace("{{questioncomments}}", SummarizeComments(question, summaryTemplate))
                    .Replace("{{questionanswer}}", string.IsNullOrEmpty(answer) ? summaryTemplate.QuestionNoAnswer : answer);
            }
            return output;
        }

        /// <summary>
        /// The answer's HTML, or an empty string when the question has no answer.
        /// </summary>
        private string SummarizeAnswer(Question question, SummaryTemplate summaryTemplate)
        {
            // MultipleChoice, Image and Signature return from their cases; every other type,
            // Password included, goes on to the value list below.
            switch (question.QuestionModel.QuestionTypeID)
            {
                case QuestionType.QuestionTypeEnum.MultipleChoice:
                    // Unselected choices are listed only with IncludeAllChoices, and only when
                    // something is selected.
                    if (!question.Answers.Any(a => a.IsSelected)) return string.Empty;
                    var choices = question.Answers.Where(a => a.IsSelected || _summarySettings.IncludeAllChoices)
                        .Select(a => (a.IsSelected ? summaryTemplate.MultiChoiceSelected : summaryTemplate.MultiChoiceUnselected)
                            .Replace("{{choice}}", WebUtility.HtmlEncode(a.Value)));
                    // With Email and Post selected out of Email, Phone and Post, the list is Email
                    // and Post as MultiChoiceSelected, joined by _listSeparator; with
                    // IncludeAllChoices, Phone appears between them as MultiChoiceUnselected,
                    // keeping the answer order.
                    return summaryTemplate.MultiChoice.Replace("{{choices}}", string.Join(_listSeparator, choices));
                case QuestionType.QuestionTypeEnum.Image:
                    // Only the first answer with image bytes is used, and its Value, such as
                    // "photo.png", is passed on with those bytes.
                    var image = question.Answers.FirstOrDefault(a => a.ImageBinary != null);
                    if (image == null) return string.Empty;
                    return SummarizeImageFragment(question, summaryTemplate, string.Empty, image.Value, image.ImageBinary);
                case QuestionType.QuestionTypeEnum.Signature:
                    // A signature comes as base64 text.
                    var signature = question.Answers.FirstOrDefault(a => !string.IsNullOrEmpty(a.Value));
                    if (signature == null) return string.Empty;
                    // The question text is passed here where the image case passes the answer's
                    // Value.
                    return SummarizeImageFragment(question, summaryTemplate, string.Empty, question.QuestionModel.Text, signature.Value);
            }

            // Blank values are dropped before the count, so a question whose answers are all empty
            // counts as unanswered.
            var values = question.Answers.Where(a => !string.IsNullOrEmpty(a.Value)).Select(a => a.Value).ToList();
            if (values.Count == 0) return string.Empty;
            // The mask is always eight stars, whatever the password's length or the number of
            // values.
            if (question.QuestionModel.QuestionTypeID == QuestionType.QuestionTypeEnum.Password && !_summarySettings.ShowPasswordText) return "********";
            // Each value is encoded on its own and then joined, so the separator itself is not
            // encoded.
            return string.Join(_listSeparator, values.Select(WebUtility.HtmlEncode));
        }

        /// <summary>
        /// A table with a column for each question of the first row.
        /// </summary>
        private string SummarizeRepeatingSection(RepeatingSection section, SummaryTemplate summaryTemplate)
        {
            // With no rows, nothing is written, not even the column labels.
            if (section.Rows.Count == 0) return string.Empty;

            var columnLabels = string.Empty;
            // Labels come only from the first row's visible questions, and SummarizeLayoutChildren
            // also skips hidden ones. The columns therefore line up only while every row has the
            // same visible questions.
            foreach (var question in section.Rows[0].Children.OfType<Question>().Where(q => q.IsVisible))
            {
                columnLabels += summaryTemplate.RepeatingSectionColumnLabel.Replace("{{columnlabel}}", WebUtility.HtmlEncode(question.QuestionModel.Text));
            }

            var rows = string.Empty;
            foreach (var row in section.Rows)
            {
                rows += summaryTemplate.RepeatingSectionRow.Replace("{{columns}}", SummarizeLayoutChildren(row.Children, summaryTemplate, true));
            }

            return summaryTemplate.RepeatingSection.Replace("{{columnlabels}}", columnLabels).Replace("{{rows}}", rows);
        }

        private string SummarizeComments(Question question, SummaryTemplate summaryTemplate)
        {
            // Without IncludeComments, or with no comments, the {{questioncomments}} token becomes
            // empty.
            if (!_summarySettings.IncludeComments || question.Comments.Count == 0) return string.Empty;

            var comments = string.Empty;
            foreach (var comment in question.Comments)
            {
                comments += summaryTemplate.QuestionComment.Replace("{{comment}}", WebUtility.HtmlEncode(comment));
            }

            var commentsLink = summaryTemplate.QuestionCommentsLink.Replace("{{questionid}}", question.QuestionModel.Id.ToString())
                .Replace("{{commentcount}}", question.Comments.Count.ToString());
            return summaryTemplate.QuestionComments.Replace("{{commentslink}}", commentsLink).Replace("{{comments}}", comments);
        }

        /// <summary>
        /// Questions whose answer name ends in "#summary-group-ID" show as one row, labelled with
        /// the first question's text and standing where that question stands. "-hide" after the ID
        /// removes the row when no question is answered, and "-noanswer-TEXT" shows TEXT instead.
        /// Values are joined by the list separator.
        /// </summary>
        private string SummarizeGroupedQuestion(Question question, string answerName, string answer, SummaryTemplate summaryTemplate)
        {
            // The text after the marker is split at '-' into at most three parts. "address" gives
            // [address], "address-hide" gives [address, hide], and "address-noanswer-Not given"
            // gives [address, noanswer, Not given]; any further hyphens stay in the third part.
            var marker = answerName.Substring(answerName.IndexOf(GroupMarker) + GroupMarker.Length).Split(new char[] { '-' }, 3);
            var groupId = marker[0];
            var output = string.Empty;

            SummaryGroupItem groupItem;
            // Only the group's first question produces output, the placeholder row; later members
            // return an empty string and only add their answers.
            if (!_summaryGroups.TryGetValue(groupId, out groupItem))
            {
                groupItem = new SummaryGroupItem
                {
                    GroupID = groupId,
                    QuestionText = question.QuestionModel.Text,
                    AnswerValues = new SortedList<int, string>(),
                    AnswerBreaks = new SortedList<int, string>(),
                    RawQuestionPlaceholder = summaryTemplate.Question.Replace("{{questiontext}}", "{{group-" + groupId + "-label}}")
                        .Replace("{{questioncomments}}", string.Empty)
                        .Replace("{{questionanswer}}", "{{group-" + groupId + "-value}}")
                };
                _summaryGroups.Add(groupId, groupItem);
                output = groupItem.RawQuestionPlaceholder;
            }

            // These flags are only set here, so a marker on any member of the group keeps them
            // set.
            if (marker.Length > 1 && marker[1].Equals("hide", StringComparison.OrdinalIgnoreCase)) groupItem.HideOnNoAnswer = true;
            // The noanswer text needs a third part, so "address-noanswer" alone changes nothing.
            if (marker.Length > 2 && marker[1].Equals("noanswer", StringComparison.OrdinalIgnoreCase)) groupItem.NoAnswerOverrideText = marker[2];

            if (!string.IsNullOrEmpty(answer))
            {
                // Both lists are keyed by the count before the add, giving 0, 1, 2 and so on, so
                // values keep the order in which the members are met; an unanswered member adds
                // nothing.
                groupItem.AnswerBreaks.Add(groupItem.AnswerValues.Count, _listSeparator);
                groupItem.AnswerValues.Add(groupItem.AnswerValues.Count, answer);
            }
            return output;
        }
    }
}
