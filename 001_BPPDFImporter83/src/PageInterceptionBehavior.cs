/*
 * Stands in for a page object while a PDF is extracted. Calls made through a proxy around a
 * PageInfo all go to Invoke, which answers property getters from fields and turns write calls into
 * temp files named from the document id and page number. Each image, text or annotation step
 * reports progress through the import delegate. Annotations are collected in memory and written as
 * one XML file when Save is called. PDFImporter later finds that file by rebuilding the same name.
 * Attachment annotations also depend on a one-time runtime patch that sends their attachment
 * writer to a temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Practices.Unity.InterceptionExtension;
using Obnevio.RepositoryAccess;
using System.Reflection;
using System.Runtime;
using System.Xml;
using System.Runtime.InteropServices;
using Obnevio.BatchProcessor;

namespace BPPDFImporter83
{
    public class PageInterceptionBehavior : IInterceptionBehavior
    {
        /// <summary>
        /// Process-wide flag, read and set under AttachmentWriterInjectLock in AddAnnotation, so
        /// the patch in InjectAttachmentWriter is applied at most once across all page behaviors.
        /// </summary>
        private static bool AttachmentWriterInjected = false;
        private static object AttachmentWriterInjectLock = new object();
        /// <summary>
        /// Per-page list filled by AddAnnotation, handed out for GetAnnotations and written by
        /// SaveAnnotations.
        /// </summary>
        private List<AnnotationBase> annotations = new List<AnnotationBase>();

        /// <summary>
        /// Getters are matched by their compiled accessor names because Invoke switches on
        /// MethodBase.Name.
        /// </summary>
        private const string EntryIdProp = "get_EntryId";
        private const string PageIdProp = "get_PageId";
        private const string PageNumberProp = "get_PageNumber";
        private const string ImageDataSizeProp = "get_ImageDataSize";
        private const string LocationDataSizeProp = "get_LocationsDataSize";
        private const string ImageFilePathProp = "get_ImageFilePath";
        private const string TextFilePathProp = "get_TextFilePath";
        private const string LocationFilePathProp = "get_LocationFilePath";

        /// <summary>
        /// Methods are matched by name only, so Invoke relies on each call's argument positions and
        /// types as it casts them.
        /// </summary>
        private const string ClearPagePartMethod = "ClearPagePart";
        private const string WriteLocationsPagePartMethod = "WriteLocationsPagePart";
        private const string WritePagePartMethod = "WritePagePart";
        private const string WriteTextPagePartMethod = "WriteTextPagePart";
        private const string SaveMethod = "Save";
        private const string AddAnnotationMethod = "AddAnnotation";
        private const string GetAnnotationsMethod = "GetAnnotations";

        public class PageEventArgs : EventArgs
        {
            public string ImageFile { get; private set; }
            public string TextFile { get; private set; }
            public string LocationFile { get; private set; }
            public string AnnotationFile { get; private set; }
            public PageEventArgs(string imageFile, string textFile, string locationFile, string annotationFile)
            {
                this.ImageFile = imageFile;
                this.TextFile = textFile;
                this.LocationFile = locationFile;
                this.AnnotationFile = annotationFile;
            }
        }

        /// <summary>
        /// Always true, so the interception pipeline runs this behavior on every call through the
        /// proxy.
        /// </summary>
        public bool WillExecute
        {
            get { return true; }
        }

        private readonly string documentId;
        private readonly int pageNumber;
        private string imageFilename;
        private string textFilename;
        private string locationFilename;
        private string annotationFilename;
        /// <summary>
        /// May be null; every call site checks it first. delegateContext is passed back unchanged
        /// on each callback.
        /// </summary>
        private readonly PdfPageImportDelegate importDelegate;
        private readonly IntPtr delegateContext;

        public PageInterceptionBehavior(string documentId, int pageNumber, PdfPageImportDelegate importDelegate, IntPtr delegateContext)
        {
            this.importDelegate = importDelegate;
            this.delegateContext = delegateContext;
            this.documentId = documentId;
            this.pageNumber = pageNumber;
        }
        public IEnumerable<Type> GetRequiredInterfaces()
        {
            return Type.EmptyTypes;
        }

        /// <summary>
        /// Never calls getNext, so the wrapped PageInfo's own members never run and every result
        /// comes from this class; any member not listed returns null.
        /// </summary>
        public IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            MyLogger.Log("Page: " + input.MethodBase.Name);
            switch (input.MethodBase.Name)
            {
                // PageId and EntryId are fixed at 1 (as long and int) for every page; only
                // PageNumber varies.
                case PageIdProp:
                    return input.CreateMethodReturn(1L);
                case EntryIdProp:
                    return input.CreateMethodReturn(1);
                case PageNumberProp:
                    return input.CreateMethodReturn(pageNumber);
                // Sizes are reported as 0 whatever was written.
                case ImageDataSizeProp:
                case LocationDataSizeProp:
                    return input.CreateMethodReturn(0);
                // These paths stay null until the matching write call has run on this page.
                case ImageFilePathProp:
                    return input.CreateMethodReturn(imageFilename);
                case LocationFilePathProp:
                    return input.CreateMethodReturn(locationFilename);
                case TextFilePathProp:
                    return input.CreateMethodReturn(textFilename);
                case ClearPagePartMethod:
                    return ClearPagePart(input, (PagePart)(int)input.Arguments[0]);
                case WriteLocationsPagePartMethod:
                    return WriteLocationsPagePart(input, (int)input.Arguments[0]);
                case WriteTextPagePartMethod:
                    return WriteTextPagePart(input, (string)input.Arguments[0]);
                case WritePagePartMethod:
                    return WritePagePart(input, (PagePart)(int)input.Arguments[0], (int)input.Arguments[1]);
                case SaveMethod:
                    return Save(input);
                case AddAnnotationMethod:
                    return AddAnnotation(input, input.Arguments[0] as AnnotationBase);
                case GetAnnotationsMethod:
                    // Returns the live list itself, so a caller sees annotations added later.
                    return input.CreateMethodReturn(annotations);
                default:
                    return input.CreateMethodReturn(null);
            }
        }

        /// <summary>
        /// Builds a PageInfo with its non-public constructor and wraps it in a transparent proxy
        /// whose calls all reach a new behavior for this page; the caller gets the proxy.
        /// </summary>
        internal static PageInfo CreatePageInterceptor(string documentId, int pageNumber, PdfPageImportDelegate importDelegate, System.IntPtr delegateContext)
        {
            PageInfo page = CreatePage();
            PageInterceptionBehavior behavior = new PageInterceptionBehavior(documentId, pageNumber, importDelegate, delegateContext);
            IInterceptionBehavior[] behaviors = new IInterceptionBehavior[] { behavior };
            return Intercept.ThroughProxy<PageInfo>(page, new TransparentProxyInterceptor(), behaviors);
        }

        // instance method is injected into AttachmentAnnotation::GetAttachmentWriter
        public Stream GetAttachmentWriter(string mimeType, long size)
        {
            // Once patched, this runs with this bound to an AttachmentAnnotation, so CustomData is
            // read by reflection from that object; AddAnnotation set it to a temp file path.
            // mimeType and size are ignored.
            return new FileStream(this.GetType().GetProperty("CustomData").GetValue(this, null) as string, FileMode.OpenOrCreate, FileAccess.Write);
        }

        /// <summary>
        /// Overwrites the start of AttachmentAnnotation.GetAttachmentWriter's compiled code so that
        /// its callers reach GetAttachmentWriter in this class.
        /// </summary>
        private static void InjectAttachmentWriter()
        {
            MethodInfo attachmentWriterInfo = typeof(AttachmentAnnotation).GetMethod("GetAttachmentWriter", BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo methodInfo = typeof(PageInterceptionBehavior).GetMethod("GetAttachmentWriter", BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            // Forces both methods to be compiled, so the addresses read next point at their
            // compiled code.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareMethod(attachmentWriterInfo.MethodHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareMethod(methodInfo.MethodHandle);
            IntPtr source = attachmentWriterInfo.MethodHandle.GetFunctionPointer();
            // delta is the target address minus the source address minus 5, counted from just past
            // the five bytes written below; a target 0x1000 bytes after the source gives 0x0FFB,
            // and the cast keeps only the low 32 bits.
            int delta = (int)((long)methodInfo.MethodHandle.GetFunctionPointer() - (long)source - 4L - 1L);
            // 0xE9 followed by delta in little-endian order; for 0x0FFB that is FB 0F 00 00.
            byte[] jump = new byte[] { 0xe9, (byte)(delta & 255), (byte)(delta >> 8 & 255), (byte)(delta >> 16 & 255), (byte)(delta >> 24 & 255) };
            Marshal.Copy(jump, 0, source, jump.Length);
            // Set only after the bytes are written, so an exception before this leaves the flag
            // false.
            AttachmentWriterInjected = true;
        }

        /// <summary>
        /// Only annotations are written here; the image, text and location files were already
        /// created by their own calls.
        /// </summary>
        private IMethodReturn Save(IMethodInvocation input)
        {
            SaveAnnotations();
            return input.CreateMethodReturn(null);
        }

        private void SaveAnnotations()
        {
            // With no annotations no file is created and annotationFilename stays null, so
            // PDFImporter's File.Exists check attaches nothing for the page.
            if (annotations.Count > 0)
            {
                // For example, documentId "abc" on page 3 gives abc-3.lfa in the temp folder; a
                // second Save replaces that file.
                annotationFilename = CreateTempFilename("lfa", this.documentId, this.pageNumber);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;

                using (XmlWriter xml = XmlWriter.Create(annotationFilename, settings))
                {
                    xml.WriteStartElement("Annotations");
                    xml.WriteAttributeString("Version", "8000");
                    foreach (var annotation in annotations)
                    {
                        annotation.SaveAnnotation(xml);
                    }
                    xml.WriteEndElement();
                }
            }
        }

        private IMethodReturn AddAnnotation(IMethodInvocation input, AnnotationBase annotation)
        {
            // Progress for annotations is reported on the first call for a page, while the list is
            // still empty. A null annotation reports but adds nothing, so the next call reports
            // again.
            if ((annotations.Count == 0) && importDelegate != null)
            {
                // When writing the first annotation, signal that both the page number and the annotation step is complete
                if (this.pageNumber == 1)
                    importDelegate(delegateContext, 0, PDFImporter.PdfAnnotationsStep);
                importDelegate(delegateContext, this.pageNumber, PDFImporter.PdfAnnotationsStep);
            }

            if (annotation != null)
            {
                MyLogger.Log(string.Format("Annotation: {0}", annotation.AnnotationType));

                // The lock makes the check and the patch one step for concurrent callers, so the
                // code is overwritten once.
                lock (AttachmentWriterInjectLock)
                    if (annotation.AnnotationType == AnnotationType.Attachment && !AttachmentWriterInjected)
                        InjectAttachmentWriter();
                // Each attachment gets its own new empty temp file, created by
                // Path.GetTempFileName, which the patched writer then opens.
                if (annotation.AnnotationType == AnnotationType.Attachment)
                    annotation.CustomData = Path.GetTempFileName();

                annotations.Add(annotation);
            }
            return input.CreateMethodReturn(null);
        }

        private IMethodReturn ClearPagePart(IMethodInvocation input, PagePart pagePart)
        {
            return input.CreateMethodReturn(null);
        }

        private IMethodReturn WritePagePart(IMethodInvocation input, PagePart pagePart, int size)
        {
            // The image step is reported before its file is created; pagePart and size are not
            // used.
            if (importDelegate != null)
                importDelegate(delegateContext, pageNumber, PDFImporter.PdfImageStep);

            imageFilename = CreateTempFilename("tif", this.documentId, this.pageNumber);
            // FileMode.CreateNew throws IOException if the file already exists. The open stream
            // goes to the caller, which writes to it and closes it.
            return input.CreateMethodReturn(new FileStream(imageFilename, FileMode.CreateNew));
        }
        private IMethodReturn WriteTextPagePart(IMethodInvocation input, string text)
        {
            if (importDelegate != null)
                importDelegate(delegateContext, pageNumber, PDFImporter.PdfTextStep);

            textFilename = CreateTempFilename("txt", this.documentId, this.pageNumber);
            // Writes the whole text at once and replaces any existing file, unlike the image and
            // location writes.
            File.WriteAllText(textFilename, text);
            return input.CreateMethodReturn(null);
        }

        /// <summary>
        /// No progress is reported for locations; the returned writer wraps the new stream in
        /// Format2.
        /// </summary>
        private IMethodReturn WriteLocationsPagePart(IMethodInvocation input, int size)
        {
            locationFilename = CreateTempFilename("loc", this.documentId, this.pageNumber);
            Stream locationStream = new FileStream(locationFilename, FileMode.CreateNew);
            return input.CreateMethodReturn(new WordLocationsWriter(locationStream, LocationDataFormat.Format2));
        }

        /// <summary>
        /// Calls PageInfo's non-public constructor with (1, 2L, null). These values are never seen
        /// through the proxy, because Invoke answers PageNumber and PageId itself.
        /// </summary>
        private static PageInfo CreatePage()
        {
            List<object> parameters = new List<object>();
            parameters.Add(1); //pageNumber
            parameters.Add(2L); //pageId
            parameters.Add(null); //sessionInfo

            Type type = typeof(PageInfo);
            return (PageInfo)type.Assembly.CreateInstance(type.FullName, false, BindingFlags.NonPublic | BindingFlags.Instance, null, parameters.ToArray(), null, null);
        }

        /// <summary>
        /// The same id, page and extension always give the same path, which lets
        /// PDFImporter.AddBPPage find the annotation file without asking the page.
        /// </summary>
        internal static string CreateTempFilename(string extension, string documentId, int pageNumber)
        {
            string filename = string.Format("{0}-{1}.{2}", documentId, pageNumber, extension);
            string filePath = Path.Combine(Path.GetTempPath(), filename);
            MyLogger.Log("Created temp file: " + filePath);
            return filePath;
        }
    }
}
