/*
 * Imports a PDF into a host document reached through COM. OpenFile only records the path.
 * ImportPDF builds an intercepted document and runs PdfExtractor over it so each page's parts land
 * in temp files. It then walks pages 1 to PageCount and attaches those files to the host's pages,
 * creating pages and part objects where they are missing. Progress goes to the callback set by
 * SetPdfPageImportDelegate, and Cancel stops the page loop. Any failure is caught, stored in Error
 * and returned as false.
 */
using System;
using System.IO;
using System.Text;
using Obnevio.PdfServices;
using Obnevio.RepositoryAccess;
using System.Runtime.InteropServices;

namespace BPPDFImporter83
{
    [ComVisible(true)]
    [Guid("A91A2BA6-4AED-43d9-8D4A-659A2A4909A4")]
    public class PdfPageImportDelegateHelper : IPdfPageImportDelegateHelper
    {
        /// <summary>
        /// The native function must stay valid for as long as the returned delegate is used.
        /// </summary>
        public PdfPageImportDelegate ImportCallbackWrapper(IntPtr funcPtr_in)
        {
            return Marshal.GetDelegateForFunctionPointer(funcPtr_in, typeof(PdfPageImportDelegate)) as PdfPageImportDelegate;
        }
    }

    [ComVisible(true)]
    [Guid("9AC3F682-5BD6-4bb8-95AC-0CADB5CDB60F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PDFImporter : IBPPDFImporter
    {
        /// <summary>
        /// Step codes passed as the pageType argument of the progress callback.
        /// </summary>
        internal const int PdfAnnotationsStep = 0;
        internal const int PdfTextStep = 1;
        internal const int PdfImageStep = 2;

        /// <summary>
        /// Resolved once, on first use of the class. Each may be null if the ProgID is unknown, and
        /// Activator.CreateInstance then throws inside ImportPDF's try.
        /// </summary>
        internal static Type PageType = GetTypeFromProgID("BPObjects81.BPPageEx");
        internal static Type ImageFileType = GetTypeFromProgID("BPObjects81.BPImageFile");
        internal static Type LocFileType = GetTypeFromProgID("BPObjects81.BPLocFile");
        internal static Type TextFileType = GetTypeFromProgID("BPObjects81.BPTextFile");
        internal static Type AnnotationsFileType = GetTypeFromProgID("BPObjects81.BPAnnotationFile");

        /// <summary>
        /// Where the runtime has no COM activation, the loaded class whose full name is the ProgID.
        /// </summary>
        private static Type GetTypeFromProgID(string progId)
        {
            try
            {
                // Returns null rather than throwing when the ProgID is not registered.
                return Type.GetTypeFromProgID(progId);
            }
            catch (NotImplementedException)
            {
                // Searches the assemblies already loaded, in order; the first match wins.
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(progId);
                    if (type != null)
                    {
                        return type;
                    }
                }
                return null;
            }
        }

        private PdfPageImportDelegate callbackDelegate;
        private IntPtr callbackContext;

        private string error;
        private bool canceled;

        private string pdfFilename;

        /// <summary>
        /// Images, text and annotations on, flattening and monochrome off, MaxPages 0. ImageDPI,
        /// JpgQuality, UseJpgCompression and ImportLocations keep 0 or false.
        /// </summary>
        public PDFImporter() : this(true, true, false, true, false, 0) { }

        public PDFImporter(bool importImages, bool importText, bool flattenFields, bool importAnnotations, bool monoImage, int maxPages)
        {
            this.ImportImages = importImages;
            this.ImportText = importText;
            this.FlattenFields = flattenFields;
            this.ImportAnnotations = importAnnotations;
            this.ConvertToMonochrome = monoImage;
            this.MaxPages = maxPages;
        }

        public bool ImportImages { get; set; }
        public bool ConvertToMonochrome { get; set; }
        public int ImageDPI { get; set; }
        public bool ImportText { get; set; }
        public bool FlattenFields { get; set; }
        public bool ImportLocations { get; set; }
        public bool ImportAnnotations { get; set; }
        public int MaxPages { get; set; }
        public bool UseJpgCompression { get; set; }
        public int JpgQuality { get; set; }
        public void SetPdfPageImportDelegate(PdfPageImportDelegate callbackDelegate, IntPtr pContext)
        {
            this.callbackDelegate = callbackDelegate;
            this.callbackContext = pContext;
        }

        public string Error { get { return error; } }

        public void Cancel()
        {
            canceled = true;
        }

        internal bool IsCanceled { get { return canceled; } }

        /// <summary>
        /// Nothing is opened or checked here, and 1 is always returned.
        /// </summary>
        public int OpenFile(string file)
        {
            pdfFilename = file;
            return 1;
        }

        /// <summary>
        /// OpenFile must run first; otherwise pdfFilename is null when it reaches the extractor.
        /// </summary>
        public bool ImportPDF(BPINTERFACES81Lib.IBPDocumentEx documentEx)
        {
            try
            {
                MyLogger.Log("PDF Filename: " + pdfFilename);
                string documentId;
                // documentId is reused in AddBPPage to rebuild annotation file names.
                DocumentInfo doc = DocumentInterceptionBehavior.GetInterceptor(callbackDelegate, callbackContext, out documentId);
                MyLogger.Log("Before create PdfExtractor");
                PdfExtractor extractor = new PdfExtractor(System.Text.Encoding.UTF8.GetString(Properties.Resources.key));
                MyLogger.Log("Before ImportPDFFile");
                extractor.ImportImages = this.ImportImages;
                extractor.MonochromeImages = ConvertToMonochrome;
                extractor.ImageResolution = ImageDPI;
                extractor.ImportText = this.ImportText;
                extractor.ImportAnnotations = this.ImportAnnotations;
                extractor.LastPage = MaxPages;
                extractor.RecompressImages = this.UseJpgCompression;
                extractor.JpegQualityLevel = this.JpgQuality;
                // Extraction finishes before any page is attached; canceled is checked only in the
                // loop below.
                extractor.ImportPDFFile(pdfFilename, doc);
                MyLogger.Log("After ImportPDFFile");

                int pageCount = doc.PageCount;
                // Pages are 1-based. A cancel leaves earlier pages attached, and the method still
                // returns true.
                for (int i = 1; i <= pageCount && !IsCanceled; i++)
                {
                    PageInfo pageInfo = doc.GetPageInfo(i);
                    this.AddBPPage(pageInfo, documentId, documentEx);
                }
            }
            catch (Exception e)
            {
                // An exception on any page stops the import; pages already attached stay, and
                // Error holds the full exception text.
                error = e.ToString();
                MyLogger.Log(error);
                return false;
            }
            return true;
        }

        private void AddBPPage(PageInfo pageInfo, string documentId, BPINTERFACES81Lib.IBPDocumentEx documentEx)
        {
            MyLogger.Log("PdfImporter.AddBPPage");
            BPINTERFACES81Lib.IBPPageEx bpPage;
            // A page number beyond the host's count appends a new page, so pages must arrive in
            // order: with 2 host pages, page 3 is appended and page 2 reuses the existing page.
            if (pageInfo.PageNumber > documentEx.GetPageCount())
            {
                bpPage = (BPINTERFACES81Lib.IBPPageEx)Activator.CreateInstance(PageType);
                documentEx.AddPage(bpPage);
            }
            else
            {
                bpPage = documentEx.GetPage(pageInfo.PageNumber);
            }

            // Each part is attached only when its path is non-empty; an existing part object is
            // reused and pointed at the new temp file.
            if (!string.IsNullOrEmpty(pageInfo.ImageFilePath))
            {
                BPINTERFACES81Lib.IBPImageFile imageFile = bpPage.Image;
                if (imageFile == null)
                {
                    imageFile = (BPINTERFACES81Lib.IBPImageFile)Activator.CreateInstance(ImageFileType);
                    bpPage.Image = imageFile;
                }
                imageFile.Filename = pageInfo.ImageFilePath;
            }


            if (!string.IsNullOrEmpty(pageInfo.TextFilePath))
            {
                MyLogger.Log("PageInfo.TextFilePath: " + pageInfo.TextFilePath);
                BPINTERFACES81Lib.IBPTextFile textFile = bpPage.Text;
                if (textFile == null)
                {
                    MyLogger.Log("Create BPTextFile");
                    textFile = (BPINTERFACES81Lib.IBPTextFile)Activator.CreateInstance(TextFileType);
                    bpPage.Text = textFile;
                }
                MyLogger.Log("Before set textFile.Filename");
                textFile.Filename = pageInfo.TextFilePath;
                MyLogger.Log("After set textFile.Filename");
            }

            if (!string.IsNullOrEmpty(pageInfo.LocationFilePath))
            {
                BPINTERFACES81Lib.IBPLocFile locFile = bpPage.Locations;
                if (locFile == null)
                {
                    locFile = (BPINTERFACES81Lib.IBPLocFile)Activator.CreateInstance(LocFileType);
                    bpPage.Locations = locFile;
                }
                locFile.Filename = pageInfo.LocationFilePath;
            }

            if (this.ImportAnnotations)
            {
                // The annotation path is not read from pageInfo but rebuilt under the name
                // SaveAnnotations uses, and attached only if that file exists.
                string annotationPath = PageInterceptionBehavior.CreateTempFilename("lfa", documentId, pageInfo.PageNumber);
                if (System.IO.File.Exists(annotationPath))
                {
                    BPINTERFACES81Lib.IBPAnnotationFile annoFile = bpPage.Annotations;
                    if (annoFile == null)
                    {
                        annoFile = (BPINTERFACES81Lib.IBPAnnotationFile)Activator.CreateInstance(AnnotationsFileType);
                        bpPage.Annotations = annoFile;
                    }
                    annoFile.Filename = annotationPath;
                }
            }
        }
    }
}
