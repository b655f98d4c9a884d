/*
 * Declares the COM contract of the PDF importer and the callback that reports progress for each
 * page. PDFImporter implements IBPPDFImporter, and PdfPageImportDelegateHelper turns a native
 * function pointer into that callback.
 */
using System;
using System.Runtime.InteropServices;
using Obnevio.RepositoryAccess;
using Obnevio.PdfServices;

namespace BPPDFImporter83
{
    /// <summary>
    /// pageType is one of PDFImporter's step constants. pagesProcessed is the page number, or 0 for
    /// the extra signal sent before page 1's first annotation.
    /// </summary>
    public delegate void PdfPageImportDelegate(System.IntPtr pContext, int pagesProcessed, int pageType);

    [Guid("BE6043F8-26A4-47c1-9AAC-E8D2B80BE625")]
    public interface IBPPDFImporter
    {
        int OpenFile(string file);
        bool ImportPDF(BPINTERFACES81Lib.IBPDocumentEx doc);
        void Cancel();
        bool ImportImages { get; set; }
        bool ImportText { get; set; }
        bool FlattenFields { get; set; }
        bool ImportLocations { get; set; }
        bool ImportAnnotations { get; set; }
        bool ConvertToMonochrome { get; set; }
        bool UseJpgCompression { get; set; }
        int JpgQuality { get; set; }
        int ImageDPI { get; set; }
        int MaxPages { get; set; }
        string Error { get; }
        void SetPdfPageImportDelegate(PdfPageImportDelegate callbackDelegate, IntPtr pContext);
    }

    [ComVisible(true)]
    [Guid("D3C5B4AA-E987-4cd6-AE60-021C33F5037F")]
    public interface IPdfPageImportDelegateHelper
    {
        /// <summary>
        /// Native callers can pass the returned delegate to SetPdfPageImportDelegate.
        /// </summary>
        PdfPageImportDelegate ImportCallbackWrapper(IntPtr funcPtr_in);
    }
}
