/*
 * Renders the pages of a PDF into bitmaps on a background thread, for subclasses that put field
 * subjects on top. Load reads the page count with the renderer and the page sizes with iText,
 * creates an empty slot for each page, and starts LoadQueuedPages. QueueLoadingPages swaps in a
 * new request for a page and its neighbours and wakes the loader. The loader renders one page at a
 * time, raises ImageLoaded with the one-based page number, and drops the cached page farthest away
 * once more than MAX_CACHED_IMAGES have been loaded. The queue, the bitmaps and the wake-ups all
 * go through lock(this), which the loader thread, callers such as TryGetPageImage, and Dispose
 * share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using iTextSharp.text;
using iTextSharp.text.pdf;
using O2S.Components.PDFRender4NET;
using Drawing = System.Drawing;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    /// <summary>
    /// T is the field collection that a subclass turns into per-page image subjects in
    /// GeneratePDFImageSubjects.
    /// </summary>
    public abstract class PDFPageImages<T> : IDisposable where T : IEnumerable<PDFField>
    {
        private const string RendererSerialNumber = "YOUR-PDFRENDER4NET-SERIAL-NUMBER";
        /// <summary>
        /// The most rendered bitmaps kept at once; a document with 50 pages or fewer never evicts
        /// any.
        /// </summary>
        private static readonly int MAX_CACHED_IMAGES = 50;

        /// <summary>
        /// One page's slot. Image is null until the loader renders the page, and null again after
        /// eviction. The subject collection exists from construction and lives as long as the slot.
        /// </summary>
        protected sealed class PDFPageImage : IDisposable
        {
            private int pageIndex;
            private Drawing.Bitmap image;
            internal Drawing.Bitmap Image
            {
                get
                {
                    return image;
                }
                set
                {
                    image = value;
                }
            }
            private ImageSubjectCollection imagesubjects = new ImageSubjectCollection();
            internal ImageSubjectCollection ImageSubjects
            {
                get
                {
                    return imagesubjects;
                }
            }

            internal PDFPageImage()
            {
            }

            internal PDFPageImage(int pageIndex, Drawing.Bitmap image)
            {
                this.pageIndex = pageIndex;
                this.image = image;
            }

            #region IDisposable Members

            public void Dispose()
            {
                // Setting image to null after disposing it lets a second Dispose skip the bitmap.
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }
                imagesubjects.Dispose();
            }

            #endregion
        }

        /// <summary>
        /// Holds the ImageLoaded handlers, which the loader thread reads without taking a lock.
        /// </summary>
        private EventHandler<EventArgs<Int32>> loadingImageFinishedEvent;

        public event EventHandler<EventArgs<Int32>> ImageLoaded
        {
            // Builds the combined delegate and swaps it in only if the field still holds the value
            // read. If another thread changed the field in between, the loop tries again with the
            // newer value, so concurrent subscribers are not lost.
            add
            {
                EventHandler<EventArgs<Int32>> loadingImageFinishedEvent_Local = this.loadingImageFinishedEvent;
                EventHandler<EventArgs<Int32>> prevLoadingImageFinishedEvent;
                do
                {
                    prevLoadingImageFinishedEvent = loadingImageFinishedEvent_Local;
                    EventHandler<EventArgs<Int32>> newLoadingImageFinishedEvent = (EventHandler<EventArgs<Int32>>)Delegate.Combine(prevLoadingImageFinishedEvent, value);
                    loadingImageFinishedEvent_Local = Interlocked.CompareExchange(ref this.loadingImageFinishedEvent, newLoadingImageFinishedEvent, prevLoadingImageFinishedEvent);
                } while (loadingImageFinishedEvent_Local != prevLoadingImageFinishedEvent);
            }
            remove
            {
                EventHandler<EventArgs<Int32>> loadingImageFinishedEvent_Local = this.loadingImageFinishedEvent;
                EventHandler<EventArgs<Int32>> prevLoadingImageFinishedEvent;
                do
                {
                    prevLoadingImageFinishedEvent = loadingImageFinishedEvent_Local;
                    EventHandler<EventArgs<Int32>> newLoadingImageFinishedEvent = (EventHandler<EventArgs<Int32>>)Delegate.Remove(prevLoadingImageFinishedEvent, value);
                    loadingImageFinishedEvent_Local = Interlocked.CompareExchange(ref this.loadingImageFinishedEvent, newLoadingImageFinishedEvent, prevLoadingImageFinishedEvent);
                } while (loadingImageFinishedEvent_Local != prevLoadingImageFinishedEvent);
            }
        }

        /// <summary>
        /// Path and password are kept so that LoadPageImage can open the file again for each page
        /// it renders.
        /// </summary>
        private string pdfFile = string.Empty;
        private int imageDpi;
        protected int ImageDpi
        {
            get
            {
                return imageDpi;
            }
        }


        private byte[] password;
        /// <summary>
        /// Set by Stop and read by the loader thread, which ends its loop once the flag is true.
        /// </summary>
        private bool closed;
        private int pageCount;
        /// <summary>
        /// One-based page numbers waiting to be rendered, in priority order. It is read and changed
        /// only under lock(this).
        /// </summary>
        private List<int> pageLoadQueue = new List<int>();

        private PDFPageImage[] images = new PDFPageImage[0];
        /// <summary>
        /// Holds one slot per page, where slot i is page i + 1; the array is empty until Load
        /// succeeds.
        /// </summary>
        protected PDFPageImage[] Images
        {
            get
            {
                return images;
            }
        }

        // The page sizes
        private Rectangle[] pageSizes = new Rectangle[0];
        /// <summary>
        /// iText page rectangles in PDF points, indexed the same way as Images.
        /// </summary>
        protected Rectangle[] PDFPageSizes
        {
            get
            {
                return pageSizes;
            }
        }

        /// <summary>
        /// Page count as read by the renderer, and 0 when no file has been loaded.
        /// </summary>
        internal int Count
        {
            get
            {
                return pageCount;
            }
        }

        // make public for designer to instanlize this control.
        public PDFPageImages()
            : this(string.Empty, 96, null)
        {
        }

        /// <summary>
        /// A dpi below 72 is raised to 72, so a request for 50 renders at 72. The constructor ends
        /// by calling Load, which may start the loader thread right away.
        /// </summary>
        public PDFPageImages(string pdfFile, int imgDpi, byte[] password)
        {
            if (imgDpi < 72)
            {
                imgDpi = 72;
            }
            imageDpi = imgDpi;

            Load(pdfFile, password);
        }

        /// <summary>
        /// A missing or empty path leaves every field as it was and starts no thread. The renderer
        /// file is opened here only to read the page count, and is then closed.
        /// </summary>
        internal void Load(string pdfFile, byte[] password)
        {
            if (!string.IsNullOrEmpty(pdfFile) && File.Exists(pdfFile))
            {
                this.pdfFile = pdfFile;
                this.password = password;
                using (PDFFile pdffile = PDFFile.Open(this.pdfFile, password))
                {
                    pdffile.SerialNumber = RendererSerialNumber;
                    this.pageCount = pdffile.PageCount;
                }

                PdfReader reader = new PdfReader(this.pdfFile, password);
                this.images = new PDFPageImage[this.pageCount];
                this.pageSizes = new Rectangle[this.pageCount];

                for (int i = 0; i < this.pageCount; i++)
                {
                    images[i] = new PDFPageImage(i, null);
                    // GetPageSize takes one-based page numbers, so slot i gets the size of page i
                    // + 1.
                    pageSizes[i] = reader.GetPageSize(i + 1);
                }

                Thread loadingThread = new Thread(LoadQueuedPages);
                loadingThread.Start();
            }
        }

        // if in loading image, stop it.
        private void Stop()
        {
            // closed is set before the pulse, so the loader sees it once it wakes from
            // Monitor.Wait.
            closed = true;
            lock (this)
            {
                Monitor.Pulse(this);
            }
        }

        #region image thread handling

        private int loadedCount;

        /// <summary>
        /// pageNum is one-based. Any requests still pending are dropped, and the page is queued
        /// first, then its neighbours in the order +1, −1, +2, −2. For example, page 1 of a 10-page
        /// file queues 1, 2, 3.
        /// </summary>
        internal void QueueLoadingPages(int pageNum)
        {
            // This lock is used to guarantee the request images to be queued the top priority.
            lock (this)
            {
                pageLoadQueue.Clear();
                AddPageToQueue(pageNum);
                AddPageToQueue(pageNum + 1);
                AddPageToQueue(pageNum - 1);
                AddPageToQueue(pageNum + 2);
                AddPageToQueue(pageNum - 2);

                Monitor.Pulse(this);
            }
        }

        /// <summary>
        /// Page numbers outside 1..pageCount are skipped quietly, which trims the neighbours at the
        /// two ends of the document.
        /// </summary>
        private void AddPageToQueue(int pageNum)
        {
            if (pageNum > 0 && pageNum <= pageCount)
            {
                pageLoadQueue.Add(pageNum);
            }
        }

        private void LoadQueuedPages()
        {
            while (!closed)
            {
                int nextLoad = -1;
                lock (this)
                {
                    // Sleeps until QueueLoadingPages or Stop pulses; an empty queue after waking
                    // just loops again. closed is read again under the lock, as a Stop since the
                    // loop test has pulsed no one.
                    if (pageLoadQueue.Count == 0 && !closed)
                        Monitor.Wait(this);

                    if (!closed)
                    {
                        // Removes entries from the front of the queue until it finds a page with
                        // no bitmap, so pages already rendered cost nothing. If the queue empties
                        // first, nextLoad stays −1.
                        while (pageLoadQueue.Count > 0)
                        {
                            int loadPage = pageLoadQueue[0] - 1;
                            pageLoadQueue.RemoveAt(0);

                            if (images[loadPage].Image == null)
                            {
                                nextLoad = loadPage;
                                break;
                            }
                        }
                    }
                }

                if (nextLoad == -1)
                {
                    continue;
                }

                // Rendering happens outside the lock, so QueueLoadingPages can replace the queue
                // while a page is being drawn.
                Drawing.Bitmap image = LoadPageImage(nextLoad);

                if (!closed)
                {
                    lock (this)
                    {
                        // Dispose may have released the pages under this lock since the test above.
                        if (closed)
                        {
                            break;
                        }
                        images[nextLoad].Image = image;
                        // loadedCount never goes down. After the 51st load, every later load
                        // evicts one bitmap, which keeps the cache at 50.
                        loadedCount++;

                        // If we have loaded over the maximum amount of images, we need
                        // to remove the loaded image farthest from the newly loaded page
                        if (loadedCount > MAX_CACHED_IMAGES)
                        {
                            int beginIndex = Array.FindIndex(images, (x) => x.Image != null);
                            int endIndex = Array.FindLastIndex(images, (x) => x.Image != null);

                            // Compares how far the new page is from the first and the last cached
                            // page, and drops the farther end. For example, with cached indices 0
                            // to 49 and a new index 60, 60 − 0 > 60 − 60, so index 0 goes. On a
                            // tie the last index goes.
                            int farthestIndex = (nextLoad - beginIndex) > (endIndex - nextLoad) ? beginIndex : endIndex;
                            PDFPageImage farthestImage = images[farthestIndex];

                            // Dispose of the farthest image and set its image to null.
                            farthestImage.Image.Dispose();
                            farthestImage.Image = null;
                        }

                    }

                    // The handler is copied to a local first, so a subscriber removed at the same
                    // moment cannot leave it null between the test and the call.
                    EventHandler<EventArgs<Int32>> handler = loadingImageFinishedEvent;
                    if (handler != null)
                    {
                        // Have to fire the event outside of lock in case there is dead lock
                        handler(this, new EventArgs<Int32>(nextLoad + 1));
                    }
                }
            }
        }

        /// <summary>
        /// pageIndex is zero-based. The file is opened again for each page, and the method returns
        /// null if the file is gone.
        /// </summary>
        private Drawing.Bitmap LoadPageImage(int pageIndex)
        {
            if (!string.IsNullOrEmpty(pdfFile) && File.Exists(pdfFile))
            {
                using (PDFFile pdffile = PDFFile.Open(pdfFile, password))
                {
                    pdffile.SerialNumber = RendererSerialNumber;
                    return pdffile.GetPageImage(pageIndex, imageDpi);
                }
            }
            else
            {
                return null;
            }
        }
        #endregion

        internal abstract void GeneratePDFImageSubjects(T pdfSubjects);

        /// <summary>
        /// Goes over every page slot, including pages whose bitmap is not loaded, since each slot
        /// keeps its own subject collection.
        /// </summary>
        internal void DetachImageSubjectsEvents()
        {
            foreach (PDFPageImage image in images)
            {
                image.ImageSubjects.DetachEvents();
            }
        }

        /// <summary>
        /// Passes the host to every page's subject collection, whether or not that page has been
        /// rendered.
        /// </summary>
        internal void AttachImageSubjectsZoomFactorChangedEvent(ImageControl host)
        {
            foreach (PDFPageImage image in images)
            {
                image.ImageSubjects.AttachZoomFactorChangedEvent(host);
            }
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            // Stops the loader before disposing the bitmaps it might still write to; the lock keeps
            // a bitmap it finishes meanwhile out of the disposed pages.
            Stop();

            lock (this)
            {
                foreach (PDFPageImage image in images)
                {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// Calls the virtual overload, so a subclass's Dispose(bool) runs before the base one.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
