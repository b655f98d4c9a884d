// Stand-in for the batch-processing host's COM interfaces (type library BPINTERFACES81Lib), holding
// only the members that the two parts and the stubs call. The host itself is not rebuilt here.
using System.Xml;

namespace BPINTERFACES81Lib
{
    public enum BPTokenDataType { bptdtString, bptdtBool }

    public enum BPTokenType { bpttPredefine, bpttMetaphase }

    public enum BPStatusMessageType { bpsmItem, bpsmWarning, bpsmError }

    public interface IBPImageFile { string Filename { get; set; } }

    public interface IBPTextFile { string Filename { get; set; } }

    public interface IBPLocFile { string Filename { get; set; } }

    public interface IBPAnnotationFile { string Filename { get; set; } }

    public interface IBPDocumentEx
    {
        string ElectronicFile { get; }
        int GetPageCount();
        void AddPage(IBPPageEx page);
        /// <summary>Page numbers start at 1.</summary>
        IBPPageEx GetPage(int pageNumber);
        IBPTokenManager GetTokenManager();
        IBPStatusMessages GetStatusMessages();
    }

    public interface IBPPageEx
    {
        IBPImageFile Image { get; set; }
        IBPTextFile Text { get; set; }
        IBPLocFile Locations { get; set; }
        IBPAnnotationFile Annotations { get; set; }
        IBPTokenManager GetTokenManager();
        IBPStatusMessages GetStatusMessages();
    }

    /// <summary>The item a process runs on: a document, or else a page.</summary>
    public interface IBPContext
    {
        IBPDocumentEx Document { get; }
        IBPPageEx Page { get; }
    }

    public interface IBPToken
    {
        string Name { get; }
        string TokenValue { get; }
        /// <summary>Every value of a multi-value token; a single-value token has one.</summary>
        object[] Values { get; }
    }

    public interface IBPTokenManager
    {
        bool IsToken(string name);
        IBPToken GetToken(string name);
        void AddToken(IBPToken token);
    }

    public interface IBPStatusMessages
    {
        void AddMessage(string text, BPStatusMessageType type);
    }

    /// <summary>A process's configuration, read element by element.</summary>
    public interface IBPXMLMarkup
    {
        string GetCurrentElementName();
        string ReadAttribute(string name);
        /// <summary>The reader that holds the markup's position.</summary>
        XmlReader Reader { get; }
    }

    /// <summary>What the host calls on a process plug-in.</summary>
    public interface IBPProcessEx
    {
        void LoadProperties(IBPXMLMarkup pXMLMarkup);
        void SaveProperties(IBPXMLMarkup pXMLMarkup);
        bool Execute(IBPContext pContext);
    }
}
