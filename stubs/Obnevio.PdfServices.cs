// Replacement of the maker's PDF import library (Obnevio.PdfServices), doing the work through the
// served PdfPig: each page's image, text, word locations and annotations go to the document's
// pages. Rendering is a plain stand-in: the page image is a blank page of the page's size at the
// resolution and colour depth asked for (TIFF, JPEG when recompressing, PNG when one bit deep).
// Like a licence server stand-in, it refuses every key.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using O2S.Components.PDFRender4NET;
using Obnevio.RepositoryAccess;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Parser.Parts;
using UglyToad.PdfPig.Tokenization.Scanner;
using UglyToad.PdfPig.Tokens;

namespace Obnevio.PdfServices
{
    public class PdfExtractor
    {
        /// <summary>Only a test's own call switches this on; nothing else accepts a key.</summary>
        internal static bool AcceptLicenceKeys;

        public PdfExtractor(string licenceKey)
        {
            if (!AcceptLicenceKeys)
            {
                throw new LicenseException(typeof(PdfExtractor), this, "The licence key was refused.");
            }
        }

        public bool ImportImages { get; set; }
        public bool MonochromeImages { get; set; }
        /// <summary>Dots per inch of the page images; 0 or less means 72, a pixel per point.</summary>
        public int ImageResolution { get; set; }
        public bool ImportText { get; set; }
        public bool ImportAnnotations { get; set; }
        /// <summary>The last page imported; 0 imports all.</summary>
        public int LastPage { get; set; }
        /// <summary>Colour page images are JPEG at JpegQualityLevel instead of TIFF.</summary>
        public bool RecompressImages { get; set; }
        public int JpegQualityLevel { get; set; }

        public void ImportPDFFile(string fileName, DocumentInfo document)
        {
            using (PdfDocument pdf = PdfDocument.Open(fileName))
            {
                int lastPage = LastPage > 0 ? Math.Min(LastPage, pdf.NumberOfPages) : pdf.NumberOfPages;
                int dpi = ImageResolution > 0 ? ImageResolution : 72;
                double scale = dpi / 72.0;
                for (int n = 1; n <= lastPage; n++)
                {
                    Page page = pdf.GetPage(n);
                    PageInfo pageInfo = document.GetPageInfo(n);
                    if (ImportImages)
                    {
                        WriteImage(pageInfo, page, dpi);
                    }
                    if (ImportText)
                    {
                        Word[] words = page.GetWords().ToArray();
                        pageInfo.WriteTextPagePart(string.Join(" ", words.Select(w => w.Text)));
                        using (WordLocationsWriter locations = pageInfo.WriteLocationsPagePart(words.Length))
                        {
                            foreach (Word word in words)
                            {
                                locations.WriteWord(word.Text, ToPixels(word.BoundingBox, page, scale));
                            }
                        }
                    }
                    if (ImportAnnotations)
                    {
                        ImportPageAnnotations(pdf, page, pageInfo, scale);
                    }
                }
            }
        }

        private void WriteImage(PageInfo pageInfo, Page page, int dpi)
        {
            using (Bitmap image = PDFFile.CreateBlankPage(page.Width, page.Height, dpi, MonochromeImages))
            using (MemoryStream data = new MemoryStream())
            {
                if (RecompressImages && !MonochromeImages)
                {
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    EncoderParameters quality = new EncoderParameters(1);
                    quality.Param[0] = new EncoderParameter(Encoder.Quality, (long)JpegQualityLevel);
                    image.Save(data, jpeg, quality);
                }
                else
                {
                    // GDI+ on Mono writes no one-bit TIFF: a one-bit page is a PNG.
                    image.Save(data, MonochromeImages ? ImageFormat.Png : ImageFormat.Tiff);
                }
                using (Stream part = pageInfo.WritePagePart(PagePart.Image, (int)data.Length))
                {
                    data.WriteTo(part);
                }
            }
        }

        /// <summary>Notes, highlights and file attachments; an attachment's file goes to the
        /// annotation's writer once the page holds the annotation.</summary>
        private static void ImportPageAnnotations(PdfDocument pdf, Page page, PageInfo pageInfo, double scale)
        {
            foreach (UglyToad.PdfPig.Annotations.Annotation annotation in page.GetAnnotations())
            {
                Rectangle bounds = ToPixels(annotation.Rectangle, page, scale);
                switch (annotation.Type)
                {
                    case UglyToad.PdfPig.Annotations.AnnotationType.Text:
                        pageInfo.AddAnnotation(new AnnotationBase(AnnotationType.Note, bounds, annotation.Content));
                        break;
                    case UglyToad.PdfPig.Annotations.AnnotationType.Highlight:
                        pageInfo.AddAnnotation(new AnnotationBase(AnnotationType.Highlight, bounds, annotation.Content));
                        break;
                    case UglyToad.PdfPig.Annotations.AnnotationType.FileAttachment:
                        AttachmentAnnotation attachment = new AttachmentAnnotation(bounds, annotation.Content);
                        pageInfo.AddAnnotation(attachment);
                        byte[] file = ReadAttachedFile(pdf, annotation.AnnotationDictionary);
                        using (Stream writer = attachment.GetAttachmentWriter("application/octet-stream", file.Length))
                        {
                            writer.Write(file, 0, file.Length);
                        }
                        break;
                }
            }
            pageInfo.Save();
        }

        /// <summary>The embedded file of the annotation's file specification: /FS /EF /F.</summary>
        private static byte[] ReadAttachedFile(PdfDocument pdf, DictionaryToken annotation)
        {
            IPdfTokenScanner scanner = pdf.Structure.TokenScanner;
            DictionaryToken fileSpecification = DirectObjectFinder.Get<DictionaryToken>(annotation.Data["FS"], scanner);
            DictionaryToken embeddedFiles = DirectObjectFinder.Get<DictionaryToken>(fileSpecification.Data["EF"], scanner);
            StreamToken file = DirectObjectFinder.Get<StreamToken>(embeddedFiles.Data["F"], scanner);
            return file.Decode(pdf.Structure.FilterProvider, scanner).ToArray();
        }

        /// <summary>From PDF space, origin bottom-left in points, to image pixels, origin top-left.</summary>
        private static Rectangle ToPixels(PdfRectangle box, Page page, double scale)
        {
            return Rectangle.Round(new RectangleF((float)(box.Left * scale), (float)((page.Height - box.Top) * scale), (float)(box.Width * scale), (float)(box.Height * scale)));
        }
    }
}
