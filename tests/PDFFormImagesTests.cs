using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Obnevio.QuickFields.Processes.PDF;
using Obnevio.QuickFields.Processes.PDF.UI;
using Xunit;

namespace Tests
{
    public class PDFFormImagesTests
    {
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        [Fact]
        public void PagesRenderOnRequestWithTheFieldsLaidOverThem()
        {
            string form = TestPdfs.Form();
            List<int> loaded = new List<int>();
            PDFFormImages images = new PDFFormImages(form, null);
            images.ImageLoaded += (sender, e) => { lock (loaded) loaded.Add(e.Value); };
            Assert.Equal(2, images.Count);
            using (PDFFieldCollection fields = new PDFFieldCollection(form, new List<PDFFieldType>(), null))
            {
                images.GeneratePDFImageSubjects(fields);
            }

            ImageSubjectCollection subjects;
            Assert.True(images.TryGetPageImageSubjects(2, out subjects));
            PDFFieldImageSubject item0 = subjects.Single();
            Assert.Equal("Item0", item0.GetSubjectName());
            // Box(0) is 72, 700 to 272, 720 on a page 792 high; 96 dpi is 4/3 pixels a point.
            RectangleF box = item0.Bounds.Single();
            Assert.Equal(new[] { 96f, 96f, 266.7f, 26.7f }, new[] { box.X, box.Y, box.Width, box.Height }.Select(v => (float)Math.Round(v, 1)));
            Assert.True(images.TryGetPageImageSubjects(1, out subjects));
            Assert.Equal(9, subjects.Count);
            Assert.Equal(2, subjects.Single(s => s.GetSubjectName() == "size").Bounds.Count);

            images.QueueLoadingPages(2);
            WaitFor(() => { lock (loaded) return loaded.Count == 2; });
            Assert.Equal(new[] { 2, 1 }, loaded);
            Assert.Equal(new Size(816, 1056), images.TryGetPageImage(1).Size);

            using (ImageControl control = new ImageControl())
            {
                images.AttachImageSubjectsZoomFactorChangedEvent(control);
                control.ZoomFactor = 2;
                Assert.Equal(box.Width * 2, item0.ShownBounds.Single().Width);
                images.DetachImageSubjectsEvents();
                control.ZoomFactor = 1;
                Assert.Equal(box.Width * 2, item0.ShownBounds.Single().Width);
            }

            images.Dispose();
            images.QueueLoadingPages(1);
            Thread.Sleep(300);
            Assert.Equal(2, loaded.Count);
            Assert.Null(images.TryGetPageImage(1));
        }

        [Fact]
        public void DisposeStopsALoaderThatIsAboutToWaitForRequests()
        {
            PDFFormImages images = new PDFFormImages(TestPdfs.Form(), null);
            Thread loader = null;
            ManualResetEvent lastLoaded = new ManualResetEvent(false), resume = new ManualResetEvent(false);
            images.ImageLoaded += (sender, e) => { if (e.Value == 2) { loader = Thread.CurrentThread; lastLoaded.Set(); resume.WaitOne(); } };
            images.QueueLoadingPages(1);
            Assert.True(lastLoaded.WaitOne(10000));

            // Once the handler returns, the loader passes its loop test and waits for this lock.
            lock (images)
            {
                resume.Set();
                Thread.Sleep(200);
                images.Dispose();
            }
            Assert.True(loader.Join(5000));
        }

        [Fact]
        public void PastFiftyLoadedPagesTheFarthestIsReleased()
        {
            string path = Path.GetTempFileName();
            Document document = new Document(PageSize.Letter);
            PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            document.Open();
            for (int n = 1; n <= 60; n++)
            {
                document.Add(new Paragraph("Page " + n));
                document.NewPage();
            }
            document.Close();

            using (PDFFormImages images = new PDFFormImages(path, null))
            {
                for (int n = 1; n <= 55; n++)
                {
                    images.QueueLoadingPages(n);
                    WaitFor(() => images.TryGetPageImage(n) != null);
                }
                lock (images)
                {
                    Assert.Equal(50, Enumerable.Range(1, 60).Count(n => images.TryGetPageImage(n) != null));
                    Assert.Null(images.TryGetPageImage(1));
                }
            }
        }
    }
}
