// Plain stand-in for the PDF page renderer (O2S.Components.PDFRender4NET): it opens the file through
// the served PdfPig for the page count and sizes, and gives each page as a blank white page of the
// page's size at the resolution asked for. It draws nothing of the page's content.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile : IDisposable
    {
        private readonly PdfDocument document;

        private PDFFile(PdfDocument document)
        {
            this.document = document;
        }

        public string SerialNumber { get; set; }
        public int PageCount { get { return document.NumberOfPages; } }

        public static PDFFile Open(string fileName, byte[] password)
        {
            ParsingOptions options = new ParsingOptions();
            if (password != null)
            {
                options.Password = Encoding.UTF8.GetString(password);
            }
            return new PDFFile(PdfDocument.Open(fileName, options));
        }

        /// <summary>pageIndex counts from 0.</summary>
        public Bitmap GetPageImage(int pageIndex, float dpi)
        {
            Page page = document.GetPage(pageIndex + 1);
            return CreateBlankPage(page.Width, page.Height, (int)dpi, false);
        }

        public void Dispose()
        {
            document.Dispose();
        }

        /// <summary>A white page of width by height points; one bit deep when monochrome.</summary>
        internal static Bitmap CreateBlankPage(double width, double height, int dpi, bool monochrome)
        {
            Bitmap page = new Bitmap((int)Math.Round(width * dpi / 72), (int)Math.Round(height * dpi / 72), monochrome ? PixelFormat.Format1bppIndexed : PixelFormat.Format24bppRgb);
            page.SetResolution(dpi, dpi);
            if (monochrome)
            {
                // Index 1 of the two-colour palette is white.
                BitmapData bits = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.WriteOnly, page.PixelFormat);
                byte[] white = new byte[bits.Stride * bits.Height];
                for (int i = 0; i < white.Length; i++)
                {
                    white[i] = 0xff;
                }
                System.Runtime.InteropServices.Marshal.Copy(white, 0, bits.Scan0, white.Length);
                page.UnlockBits(bits);
            }
            else
            {
                using (Graphics graphics = Graphics.FromImage(page))
                {
                    graphics.Clear(Color.White);
                }
            }
            return page;
        }
    }
}
