// Plain stand-in for the Aspose.Words document renderer (a paid library that is not used here). It
// writes no real Pdf, Docx or Doc: Document.Save writes a plain-text rendering of what the builder
// was given, the format's name first, then the body's text and the primary footer with its fields
// and font settings.
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Pdf,
        Docx,
        Doc
    }

    public enum HeaderFooterType
    {
        FooterPrimary
    }

    public enum ParagraphAlignment
    {
        Left,
        Center,
        Right
    }

    public class Font
    {
        public System.Drawing.Color Color { get; set; }
        public string Name { get; set; }
        public double Size { get; set; }
    }

    public class ParagraphFormat
    {
        public ParagraphAlignment Alignment { get; set; }
    }

    public class Document
    {
        internal StringBuilder Html = new StringBuilder();
        internal StringBuilder Footer = new StringBuilder();
        internal Font FooterFont;
        internal ParagraphFormat FooterFormat;

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            var text = Regex.Replace(Html.ToString(), "<[^>]*>", " ");
            var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true);
            writer.WriteLine(saveFormat);
            foreach (var line in WebUtility.HtmlDecode(text).Split('\n'))
            {
                var words = Regex.Replace(line, @"\s+", " ").Trim();
                if (words.Length > 0) writer.WriteLine(words);
            }
            if (Footer.Length > 0)
            {
                writer.WriteLine("Footer: " + Footer);
                writer.WriteLine("Footer font: {0}, {1}, {2}, {3}", FooterFont.Name, FooterFont.Size, FooterFont.Color.Name, FooterFormat.Alignment);
            }
            writer.Flush();
        }
    }

    public class DocumentBuilder
    {
        private bool _inFooter;

        public Document Document { get; set; } = new Document();
        public Font Font { get; } = new Font();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

        public void InsertHtml(string html)
        {
            Document.Html.Append(html);
        }

        /// <summary>
        /// Here the type is ignored and writing never leaves the footer; Aspose.Words moves to the
        /// requested header or footer.
        /// </summary>
        public void MoveToHeaderFooter(HeaderFooterType headerFooterType)
        {
            _inFooter = true;
            Document.FooterFont = Font;
            Document.FooterFormat = ParagraphFormat;
        }

        public void Write(string text)
        {
            if (_inFooter) Document.Footer.Append(text);
            else Document.Html.Append(WebUtility.HtmlEncode(text));
        }

        /// <summary>
        /// Here updateField is ignored and the literal text {PAGE} or {NUMPAGES} is written;
        /// Aspose.Words inserts a real field that layout fills with numbers.
        /// </summary>
        public void InsertField(Fields.FieldType fieldType, bool updateField)
        {
            Write(fieldType == Fields.FieldType.FieldPage ? "{PAGE}" : "{NUMPAGES}");
        }
    }
}

namespace Aspose.Words.Fields
{
    public enum FieldType
    {
        FieldPage,
        FieldNumPages
    }
}
