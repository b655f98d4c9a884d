using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Tests
{
    /// <summary>Writes the PDFs the tests read.</summary>
    internal static class TestPdfs
    {
        internal static readonly byte[] AttachedFile = System.Text.Encoding.ASCII.GetBytes("attached data");

        /// <summary>Two letter-size pages of text; page 1 holds a note, a highlight and a file
        /// attachment.</summary>
        internal static string TwoPages()
        {
            string path = Path.GetTempFileName();
            Document document = new Document(PageSize.Letter);
            PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            document.Open();
            document.Add(new Paragraph("Hello import"));
            writer.AddAnnotation(PdfAnnotation.CreateText(writer, new Rectangle(72, 600, 92, 620), "Note", "A note", false, "Comment"));
            writer.AddAnnotation(PdfAnnotation.CreateMarkup(writer, new Rectangle(72, 700, 300, 720), "Marked", PdfAnnotation.MARKUP_HIGHLIGHT, new float[] { 72, 720, 300, 720, 72, 700, 300, 700 }));
            writer.AddAnnotation(PdfAnnotation.CreateFileAttachment(writer, new Rectangle(400, 600, 420, 620), "A file", AttachedFile, "data.txt", "data.txt"));
            document.NewPage();
            document.Add(new Paragraph("Second page"));
            document.Close();
            return path;
        }
    }
}
