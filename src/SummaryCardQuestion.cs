/*
 * Implements a custom question that turns the answers of a referenced data source question into a
 * set of contact cards. WriteHtml finds the question named by the Data Question ID input and
 * pivots its answers, each a column of values, into one dictionary per record. It renders each
 * record through SummaryCard, using the contact template and a shared style block read from
 * embedded resources. UpdateAttributes does nothing, so this question publishes no outputs.
 */
using Intelledox.Extension;
using Intelledox.Extension.CustomQuestion;
using Intelledox.QAWizard;
using Intelledox.QAWizard.Design;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

namespace InfinitiFormSummaryExtension
{
    class SummaryCardQuestion : CustomQuestionExtension
    {
        #region Identities
        public override ExtensionIdentity ExtensionIdentity { get; protected set; } = new ExtensionIdentity
        {
            Id = new Guid("4ec80c75-26af-4637-95b5-0adaa02ba66c"),
            Name = "Summary Card"
        };
        #endregion

        private Guid _Input_DataQuestionId = new Guid("e5792c5f-471b-41d6-a7bb-ceb75b01b7b4");


        public override byte[] Icon16x16Png => FormSummaryConnectorSettings.GetIcon("InfinitiFormSummaryExtension.SummaryCardIcon16.png");

        public override byte[] Icon48x48Png => FormSummaryConnectorSettings.GetIcon("InfinitiFormSummaryExtension.SummaryCardIcon48.png");

        public override void UpdateAttributes(string controlPrefix, NameValueCollection postedFormValues, CustomQuestionProperties props)
        {
            
        }

        public override List<AvailableInput> GetAvailableInputs()
        {
            return new List<AvailableInput>() {
                            new AvailableInput() {Id=_Input_DataQuestionId,Name="Data Question ID"}
            };
        }


        public override void WriteHtml(string controlPrefix, CustomQuestionProperties props, System.IO.TextWriter writer)
        {
            //Get the settings
            var dataQuestionId = props.GetInputValue<int>(_Input_DataQuestionId, 0);
            // The input is read as an integer question id, defaulting to 0 when unset; if no
            // question is found, the error message is written.
            Question dataQuestion = props.Question.WizardFragment.WizardSession.FindQuestion(dataQuestionId.ToString());
            
            // The question must both be found and be of the data source type before the cast
            // below; any other case writes the error message.
            if (dataQuestion != null && dataQuestion.QuestionModel.QuestionTypeID == QuestionType.QuestionTypeEnum.DatasourceQuestion)
            {
                //This question
                var datasourceQuestion = (DatasourceQuestion)dataQuestion;

                //Get the data source record
                List<Dictionary<string,string>> dataResults = new List<Dictionary<string,string>>();
                foreach (DatasourceAnswer answer in datasourceQuestion.Answers)
                {
                    // Records are aligned by position. The first answer that yields values creates
                    // one dictionary per value, and each later answer adds its value at the same
                    // index. For example, Name giving [Ann, Bo] and Phone giving [1, 2] produce
                    // {Name: Ann, Phone: 1} and {Name: Bo, Phone: 2}. Because the test is on the
                    // count, an answer that yields no values leaves the list empty for the next
                    // answer to start it.
                    if(dataResults.Count == 0)
                    {
                        //First one needs to add the data structure
                        foreach(var record in answer.OutputValues(true))
                        {
                            var dataItem = new Dictionary<string, string>();
                            dataItem.Add(answer.AnswerModel.Name, record.ToString());
                            dataResults.Add(dataItem);
                        }
                    }
                    else
                    {
                        int counter = 0;
                        foreach (var record in answer.OutputValues(true))
                        {
                            // The first answer's value count sets how many records exist, and each
                            // answer's name becomes a key in every record.
                            dataResults[counter].Add(answer.AnswerModel.Name, record.ToString());
                            counter++;
                        }
                    }

                }
                
                //get the styling information
                string styles = "<style>" + GetHtmlResource("SummaryCardStyles.css") + "</style>";
                string cardTemplateBase = GetHtmlResource("SummaryCardTemplate-Contact.html");
                // The style block is written once ahead of all cards, even when there are no
                // records.
                string renderedCards = styles;
                foreach (var record in dataResults)
                {
                    SummaryCard card = new SummaryCard();
                    card.CardData = record;
                    card.CardTemplate = cardTemplateBase;
                    // Every card uses the same contact template and card type.
                    card.CardType = "Contact";
                    renderedCards += card.RenderCard();
                }
                writer.Write(renderedCards);
            }
            else
            {
                writer.Write("Summary card error: must include reference to a data source question.");
            }

        }

        private string GetHtmlResource(string resourceFilename)
        {
            // Bare file names get the assembly's HtmlTemplates resource prefix, so
            // "SummaryCardStyles.css" and its already-prefixed form resolve to the same resource.
            if (!resourceFilename.StartsWith("InfinitiFormSummaryExtension.HtmlTemplates.")) resourceFilename = "InfinitiFormSummaryExtension.HtmlTemplates." + resourceFilename;

            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceFilename);
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
