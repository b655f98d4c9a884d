using System;
using System.Collections.ObjectModel;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    /// <summary>
    /// The subjects laid over one page image.
    /// </summary>
    public sealed class ImageSubjectCollection : Collection<PDFFieldImageSubject>, IDisposable
    {
        internal void AttachZoomFactorChangedEvent(ImageControl host)
        {
            foreach (PDFFieldImageSubject subject in this)
            {
                subject.AttachZoomFactorChangedEvent(host);
            }
        }

        internal void DetachEvents()
        {
            foreach (PDFFieldImageSubject subject in this)
            {
                subject.DetachEvents();
            }
        }

        public void Dispose()
        {
            DetachEvents();
            Clear();
        }
    }
}
