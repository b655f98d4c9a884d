using System;
using System.Windows.Forms;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    /// <summary>
    /// The view of a page image, shown at its zoom factor; the subjects laid over the image follow
    /// that zoom.
    /// </summary>
    public class ImageControl : Control
    {
        private float zoomFactor = 1;

        public event EventHandler ZoomFactorChanged;

        /// <summary>
        /// Shown size over image size: 1 shows the image pixel for pixel.
        /// </summary>
        public float ZoomFactor
        {
            get
            {
                return zoomFactor;
            }
            set
            {
                if (zoomFactor != value)
                {
                    zoomFactor = value;
                    OnZoomFactorChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnZoomFactorChanged(EventArgs e)
        {
            if (ZoomFactorChanged != null)
            {
                ZoomFactorChanged(this, e);
            }
        }
    }
}
