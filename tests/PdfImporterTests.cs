using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using BPINTERFACES81Lib;
using BPObjects81;
using BPPDFImporter83;
using Obnevio.PdfServices;
using Obnevio.RepositoryAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs only where the attachment writer's x86-64 jump can be injected.</summary>
    public sealed class X64FactAttribute : FactAttribute
    {
        public X64FactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Skip = "The attachment writer is injected as an x86-64 jump.";
            }
        }
    }

    public class PdfImporterTests : IDisposable
    {
        private readonly string pdf = TestPdfs.TwoPages();
        private readonly BPDocumentEx document = new BPDocumentEx();

        public PdfImporterTests()
        {
            PdfExtractor.AcceptLicenceKeys = true;
        }

        public void Dispose()
        {
            PdfExtractor.AcceptLicenceKeys = false;
        }

        private bool Import(PDFImporter importer)
        {
            importer.OpenFile(pdf);
            return importer.ImportPDF(document);
        }

        [Fact]
        public void ImportAddsAHostPagePerPdfPageWithItsFiles()
        {
            Assert.True(Import(new PDFImporter { ImageDPI = 144 }));

            Assert.Equal(2, document.GetPageCount());
            IBPPageEx first = document.GetPage(1);
            using (Bitmap image = new Bitmap(first.Image.Filename))
            {
                Assert.Equal(new Size(1224, 1584), image.Size);
                Assert.Equal(PixelFormat.Format24bppRgb, image.PixelFormat);
            }
            Assert.Equal("Hello import", File.ReadAllText(first.Text.Filename));
            Assert.EndsWith(" Hello", File.ReadAllLines(first.Locations.Filename)[0]);
            XElement annotations = XElement.Load(first.Annotations.Filename);
            Assert.Equal(new[] { "Note", "Highlight", "Attachment" }, annotations.Elements().Select(a => (string)a.Attribute("Type")));
            // The annotations file is named by the rule that AddBPPage rebuilds it from.
            string documentId = Path.GetFileNameWithoutExtension(first.Image.Filename).Split('-')[0];
            Assert.Equal(Path.Combine(Path.GetTempPath(), documentId + "-1.lfa"), first.Annotations.Filename);
            // A page without annotations gets no annotations file.
            Assert.Null(document.GetPage(2).Annotations);
        }

        [Fact]
        public void ImportHonoursItsOptions()
        {
            Assert.True(Import(new PDFImporter(true, false, false, false, true, 1) { ImageDPI = 72 }));
            IBPPageEx page = document.GetPage(1);
            Assert.Equal(1, document.GetPageCount());
            Assert.Null(page.Text);
            Assert.Null(page.Locations);
            Assert.Null(page.Annotations);
            using (Bitmap image = new Bitmap(page.Image.Filename))
            {
                Assert.Equal(PixelFormat.Format1bppIndexed, image.PixelFormat);
                Assert.Equal(new Size(612, 792), image.Size);
            }

            Assert.True(Import(new PDFImporter(false, true, false, false, false, 0) { UseJpgCompression = true, JpgQuality = 50 }));
            Assert.Equal(2, document.GetPageCount());
            // The text-only import replaced no image; the pages reused keep the earlier one.
            Assert.Equal(page.Image.Filename, document.GetPage(1).Image.Filename);
            Assert.Null(document.GetPage(2).Image);

            Assert.True(Import(new PDFImporter { UseJpgCompression = true, JpgQuality = 50 }));
            using (Image image = Image.FromFile(document.GetPage(2).Image.Filename))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            }
        }

        [Fact]
        public void ProgressIsReportedForEachPageStep()
        {
            List<string> steps = new List<string>();
            PDFImporter importer = new PDFImporter();
            importer.SetPdfPageImportDelegate((context, page, step) => steps.Add(context + ":" + page + "," + step), new IntPtr(7));

            Assert.True(Import(importer));

            Assert.Equal(new[] { "7:1,2", "7:1,1", "7:0,0", "7:1,0", "7:2,2", "7:2,1" }, steps);
        }

        [Fact]
        public void FailuresReturnFalseWithTheExceptionInErrorAndKeepThePages()
        {
            document.AddPage(new BPPageEx());
            PDFImporter importer = new PDFImporter();
            importer.OpenFile(pdf + ".missing");
            Assert.False(importer.ImportPDF(document));
            Assert.Contains(pdf + ".missing", importer.Error);

            PdfExtractor.AcceptLicenceKeys = false;
            Assert.False(Import(importer));
            Assert.Contains("LicenseException", importer.Error);
            Assert.Equal(1, document.GetPageCount());
        }

        [Fact]
        public void ImportReusesTheHostPagesThatExist()
        {
            BPPageEx existing = new BPPageEx { Image = new BPImageFile { Filename = "old.tif" } };
            document.AddPage(existing);

            Assert.True(Import(new PDFImporter()));

            Assert.Equal(2, document.GetPageCount());
            Assert.Same(existing, document.GetPage(1));
            Assert.EndsWith("-1.tif", existing.Image.Filename);
        }

        [Fact]
        public void PageInterceptorAnswersThePageItselfWithoutARepository()
        {
            PageInfo page = PageInterceptionBehavior.CreatePageInterceptor("doc", 3, null, IntPtr.Zero);

            Assert.Equal(new long[] { 3, 1, 1, 0, 0 }, new long[] { page.PageNumber, page.PageId, page.EntryId, page.ImageDataSize, page.LocationsDataSize });
            Assert.Null(page.ImageFilePath);
        }

        [X64Fact]
        public void AttachmentDataLandsInTheFileNamedByCustomData()
        {
            Assert.True(Import(new PDFImporter()));

            XElement attachment = XElement.Load(document.GetPage(1).Annotations.Filename).Elements().Last();
            Assert.Equal(TestPdfs.AttachedFile, File.ReadAllBytes((string)attachment.Attribute("CustomData")));
        }

        [Fact]
        public void CancelStopsAddingPages()
        {
            PDFImporter importer = new PDFImporter();
            importer.SetPdfPageImportDelegate((context, page, step) => importer.Cancel(), IntPtr.Zero);

            Import(importer);

            Assert.Equal(0, document.GetPageCount());
        }

        [Fact]
        public void ImportCallbackWrapperCallsTheNativeFunction()
        {
            List<int> calls = new List<int>();
            PdfPageImportDelegate native = (context, page, step) => calls.Add(page * 10 + step);
            IntPtr pointer = Marshal.GetFunctionPointerForDelegate(native);

            new PdfPageImportDelegateHelper().ImportCallbackWrapper(pointer)(IntPtr.Zero, 3, 2);

            Assert.Equal(new[] { 32 }, calls);
            GC.KeepAlive(native);
        }
    }
}
