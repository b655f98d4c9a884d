/*
 * Renders the pages of a PDF form through the base PDFPageImages loader and lays each form field's
 * rectangles over the rendered page. Field bounds arrive in PDF points, with y growing upward from
 * the page bottom. They are scaled by ImageDpi/72 and flipped so they measure down from the top of
 * the bitmap, then stored as disabled subjects on the page that holds the field.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using iText = iTextSharp.text;
using O2S.Components.PDFRender4NET;
using System.Diagnostics.CodeAnalysis;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    public sealed class PDFFormImages : PDFPageImages<PDFFieldCollection>
    {
        /// <summary>
        /// With an empty path the base Load does nothing, so the instance has zero pages and starts
        /// no loader thread.
        /// </summary>
        public PDFFormImages()
            : this(string.Empty, null)
        {
        }

        public PDFFormImages(string pdfFile, byte[] password)
            : this(pdfFile, 96, password)
        {
        }

        private PDFFormImages(string pdfFile, int imgDpi, byte[] password) :
            base(pdfFile, imgDpi, password)
        {
            // This runs only after the base constructor, which has already started the loader
            // thread; zoomFactor is read only by GeneratePDFImageSubjects. At 96 dpi the factor is
            // 96/72 = 1.333.
            zoomFactor = this.ImageDpi / 72.0;
        }


        /// <summary>
        /// Takes the same lock the loader holds when it stores or evicts bitmaps. Returns null when
        /// the one-based page is out of range or has not been rendered yet.
        /// </summary>
        internal Bitmap TryGetPageImage(int pageNum)
        {
            lock (this)
            {
                if (pageNum >= 1 && pageNum <= this.Count)
                {
                    return this.Images[pageNum - 1].Image;
                }
            }
            return null;
        }

        /// <summary>
        /// Page numbers are one-based. Each page entry owns a subject collection from its creation,
        /// so any page in range returns true.
        /// </summary>
        internal bool TryGetPageImageSubjects(int page, out ImageSubjectCollection imageSubjects)
        {
            imageSubjects = null;
            if (page > 0 && page <= this.Count)
            {
                imageSubjects = this.Images[page - 1].ImageSubjects;
            }
            return imageSubjects != null;
        }

        #region PDF Fields
        private double zoomFactor;

        internal override void GeneratePDFImageSubjects(PDFFieldCollection pdfSubjects)
        {
            iText.Rectangle pageSize;
            int pageIndex;
            foreach (PDFField field in pdfSubjects)
            {
                // field.Page is one-based, so it is mapped to the array slot for both page sizes
                // and images.
                pageIndex = field.Page - 1;
                pageSize = this.PDFPageSizes[pageIndex];
                List<RectangleF> boundList = new List<RectangleF>();

                foreach (RectangleF r in field.Bound)
                {
                    // Height + Bottom is the page's top edge, so this is the distance from the
                    // field's upper edge down to that top edge, in pixels. For example, a
                    // 792-point page with bottom 0 and r.Top = 700 at zoom 1.333 gives (792 − 700)
                    // × 1.333 ≈ 122.7.
                    float top = (float)((pageSize.Height + pageSize.Bottom - r.Top) * zoomFactor);
                    float left = (float)((r.Left - pageSize.Left) * zoomFactor);
                    float width = (float)(r.Width * zoomFactor);
                    float height = (float)(r.Height * zoomFactor);
                    boundList.Add(new RectangleF(left, top, width, height));
                }

                PDFFieldImageSubject imageSubject = new PDFFieldImageSubject(field.Name,
                    boundList, PDFFieldStatus.Disable, field.TabOrder);
                this.Images[pageIndex].ImageSubjects.Add(imageSubject);
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
