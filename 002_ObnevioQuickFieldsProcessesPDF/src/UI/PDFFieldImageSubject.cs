using System;
using System.Collections.Generic;
using System.Drawing;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    /// <summary>
    /// A form field laid over its page image: its boxes in image pixels, and as shown at the zoom
    /// of the image control it is attached to.
    /// </summary>
    public sealed class PDFFieldImageSubject : IImageSubjectIndentifier
    {
        private readonly string name;
        private readonly List<RectangleF> bounds;
        private ImageControl host;

        public PDFFieldImageSubject(string name, List<RectangleF> bounds, PDFFieldStatus status, int tabOrder)
        {
            this.name = name;
            this.bounds = bounds;
            this.Status = status;
            this.TabOrder = tabOrder;
            this.ShownBounds = bounds;
        }

        public PDFFieldStatus Status { get; set; }
        public int TabOrder { get; private set; }

        /// <summary>
        /// The boxes in image pixels.
        /// </summary>
        public List<RectangleF> Bounds
        {
            get
            {
                return bounds;
            }
        }

        /// <summary>
        /// The boxes at the zoom of the attached image control.
        /// </summary>
        public List<RectangleF> ShownBounds { get; private set; }

        public string GetSubjectName()
        {
            return name;
        }

        internal void AttachZoomFactorChangedEvent(ImageControl host)
        {
            DetachEvents();
            this.host = host;
            host.ZoomFactorChanged += OnZoomFactorChanged;
            OnZoomFactorChanged(host, EventArgs.Empty);
        }

        internal void DetachEvents()
        {
            if (host != null)
            {
                host.ZoomFactorChanged -= OnZoomFactorChanged;
                host = null;
            }
        }

        private void OnZoomFactorChanged(object sender, EventArgs e)
        {
            float zoom = host.ZoomFactor;
            ShownBounds = bounds.ConvertAll(r => new RectangleF(r.X * zoom, r.Y * zoom, r.Width * zoom, r.Height * zoom));
        }
    }
}
