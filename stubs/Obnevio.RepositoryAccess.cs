// Replacement of the maker's repository SDK (Obnevio.RepositoryAccess) with the members that the
// PDF importer and the extractor replacement use. There is no repository here: a member that would
// need one throws, and the importer's interceptors answer it instead.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace Obnevio.RepositoryAccess
{
    public enum PagePart { Image }

    public enum LocationDataFormat { Format2 = 2 }

    public enum AnnotationType { Note, Highlight, Attachment }

    public class DocumentInfo : MarshalByRefObject
    {
        internal DocumentInfo(object sessionInfo)
        {
        }

        public int PageCount { get { throw NoRepository(); } }
        public PageInfo GetPageInfo(int pageNumber) { throw NoRepository(); }

        internal static Exception NoRepository()
        {
            return new NotSupportedException("There is no repository: this member is answered by an interceptor only.");
        }
    }

    public class PageInfo : MarshalByRefObject
    {
        private readonly int pageNumber;
        private readonly long pageId;

        internal PageInfo(int pageNumber, long pageId, object sessionInfo)
        {
            this.pageNumber = pageNumber;
            this.pageId = pageId;
        }

        public int PageNumber { get { return pageNumber; } }
        public long PageId { get { return pageId; } }
        public int EntryId { get { throw DocumentInfo.NoRepository(); } }
        public int ImageDataSize { get { throw DocumentInfo.NoRepository(); } }
        public int LocationsDataSize { get { throw DocumentInfo.NoRepository(); } }
        public string ImageFilePath { get { throw DocumentInfo.NoRepository(); } }
        public string TextFilePath { get { throw DocumentInfo.NoRepository(); } }
        public string LocationFilePath { get { throw DocumentInfo.NoRepository(); } }
        public Stream WritePagePart(PagePart pagePart, int size) { throw DocumentInfo.NoRepository(); }
        public void WriteTextPagePart(string text) { throw DocumentInfo.NoRepository(); }
        public WordLocationsWriter WriteLocationsPagePart(int size) { throw DocumentInfo.NoRepository(); }
        public void AddAnnotation(AnnotationBase annotation) { throw DocumentInfo.NoRepository(); }
        public void Save() { throw DocumentInfo.NoRepository(); }
    }

    /// <summary>An annotation of a page; its bounds are in pixels of the page image.</summary>
    public class AnnotationBase
    {
        public AnnotationBase(AnnotationType annotationType, Rectangle bounds, string contents)
        {
            AnnotationType = annotationType;
            Bounds = bounds;
            Contents = contents;
        }

        public AnnotationType AnnotationType { get; private set; }
        public Rectangle Bounds { get; private set; }
        public string Contents { get; private set; }
        public string CustomData { get; set; }

        public void SaveAnnotation(XmlWriter writer)
        {
            writer.WriteStartElement("Annotation");
            writer.WriteAttributeString("Type", AnnotationType.ToString());
            writer.WriteAttributeString("Bounds", string.Format("{0} {1} {2} {3}", Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height));
            if (CustomData != null)
            {
                writer.WriteAttributeString("CustomData", CustomData);
            }
            writer.WriteString(Contents);
            writer.WriteEndElement();
        }
    }

    public class AttachmentAnnotation : AnnotationBase
    {
        public AttachmentAnnotation(Rectangle bounds, string contents) : base(AnnotationType.Attachment, bounds, contents)
        {
        }

        /// <summary>Never inlined, so that a writer put in its place is the one that runs.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetAttachmentWriter(string mimeType, long size)
        {
            throw DocumentInfo.NoRepository();
        }
    }

    /// <summary>Format2 writes a line per word: left, top, width and height in pixels, then the
    /// word.</summary>
    public class WordLocationsWriter : IDisposable
    {
        private readonly StreamWriter writer;

        public WordLocationsWriter(Stream stream, LocationDataFormat format)
        {
            writer = new StreamWriter(stream, new UTF8Encoding(false));
        }

        public void WriteWord(string word, Rectangle bounds)
        {
            writer.WriteLine("{0} {1} {2} {3} {4}", bounds.Left, bounds.Top, bounds.Width, bounds.Height, word);
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }
}
