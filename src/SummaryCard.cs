/*
 * Renders one card by filling an HTML template from a dictionary of field names to values.
 * RenderCard first repeats the section between the answer-list markers once per dictionary entry.
 * It then fills the card-type placeholder and finally replaces each {{fieldname}} placeholder,
 * matching on the lowercased field name. CardData must be set before rendering, because both loops
 * enumerate it.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace InfinitiFormSummaryExtension
{
    class SummaryCard
    {
        private static string PH_ANSWERLIST_START = "{{#summarycard-answerlist}}";
        private static string PH_ANSWERLIST_END = "{{/summarycard-answerlist}}";
        private static string PH_ANSWERNAME = "{{summarycard-answername}}";
        private static string PH_ANSWERVALUE = "{{summarycard-answervalue}}";
        private static string PH_CARDTYPE = "{{summarycard-type}}";
        public Dictionary<string, string> CardData;
        public string CardType = "Contact";
        public string CardTemplate = "";

        public string RenderCard()
        {
            string card = CardTemplate;
            //Does this template have parameterized answer values?
            string resultAnswerPattern = string.Empty;
            // When the start marker is missing, IndexOf gives -1 and adding the marker length
            // makes answerListStart positive, so the answerListStart > -1 test does not catch that
            // case; for example answerListStart becomes -1 + 27 = 26.
            int answerListStart = card.IndexOf(PH_ANSWERLIST_START) + PH_ANSWERLIST_START.Length;
            int answerListEnd = card.LastIndexOf(PH_ANSWERLIST_END);
            if (answerListStart > -1 && answerListEnd > -1)
            {
                resultAnswerPattern = card.Substring(answerListStart, answerListEnd - answerListStart);
                //Generate answer values
                string renderedAnswerList = string.Empty;
                foreach (KeyValuePair<string, string> cardField in CardData)
                {
                    // Keys and values are HTML-encoded. For a pattern
                    // "<li>{{summarycard-answername}}: {{summarycard-answervalue}}</li>" and
                    // CardData {Name: "A&B"}, this yields "<li>Name: A&amp;B</li>".
                    renderedAnswerList += resultAnswerPattern.Replace(PH_ANSWERNAME, WebUtility.HtmlEncode(cardField.Key)).Replace(PH_ANSWERVALUE, WebUtility.HtmlEncode(cardField.Value));
                }
                // Replacing the pattern text swaps every occurrence of it in the card, after which
                // the markers themselves are removed.
                card = card.Replace(resultAnswerPattern, renderedAnswerList).Replace(PH_ANSWERLIST_START, "").Replace(PH_ANSWERLIST_END, "");
            }

            // CardType is inserted without HTML encoding, unlike the field values.
            card = card.Replace(PH_CARDTYPE, CardType);

            //Replace the templates
            foreach (KeyValuePair<string, string> cardField in CardData)
            {
                // Only the key is lowercased, so template placeholders must be written in lower
                // case; the key Email matches {{email}} but not {{Email}}.
                card = card.Replace("{{" + cardField.Key.ToLower() + "}}", WebUtility.HtmlEncode(cardField.Value));
            }

            return card;
        }
    }
}
