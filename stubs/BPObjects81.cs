// Plain stand-ins for the batch-processing host's own objects (ProgIds BPObjects81.*): a document
// and its pages with their files, tokens and status messages, a process's configuration markup and
// the context of one item. They hold what the host hands a plug-in and nothing of the host itself.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using BPINTERFACES81Lib;

namespace BPObjects81
{
    [ProgId("BPObjects81.BPImageFile")]
    public class BPImageFile : IBPImageFile { public string Filename { get; set; } }

    [ProgId("BPObjects81.BPTextFile")]
    public class BPTextFile : IBPTextFile { public string Filename { get; set; } }

    [ProgId("BPObjects81.BPLocFile")]
    public class BPLocFile : IBPLocFile { public string Filename { get; set; } }

    [ProgId("BPObjects81.BPAnnotationFile")]
    public class BPAnnotationFile : IBPAnnotationFile { public string Filename { get; set; } }

    [ProgId("BPObjects81.BPPageEx")]
    public class BPPageEx : IBPPageEx
    {
        private readonly BPTokenManager tokenManager = new BPTokenManager();
        private readonly BPStatusMessages statusMessages = new BPStatusMessages();

        public IBPImageFile Image { get; set; }
        public IBPTextFile Text { get; set; }
        public IBPLocFile Locations { get; set; }
        public IBPAnnotationFile Annotations { get; set; }
        public IBPTokenManager GetTokenManager() { return tokenManager; }
        public IBPStatusMessages GetStatusMessages() { return statusMessages; }
    }

    public class BPDocumentEx : IBPDocumentEx
    {
        private readonly List<IBPPageEx> pages = new List<IBPPageEx>();
        private readonly BPTokenManager tokenManager = new BPTokenManager();
        private readonly BPStatusMessages statusMessages = new BPStatusMessages();

        public string ElectronicFile { get; set; }
        public int GetPageCount() { return pages.Count; }
        public void AddPage(IBPPageEx page) { pages.Add(page); }
        public IBPPageEx GetPage(int pageNumber) { return pages[pageNumber - 1]; }
        public IBPTokenManager GetTokenManager() { return tokenManager; }
        public IBPStatusMessages GetStatusMessages() { return statusMessages; }
    }

    public class BPToken : IBPToken
    {
        public BPToken(string name, object[] values, BPTokenDataType dataType)
        {
            Name = name;
            Values = values;
            DataType = dataType;
        }

        public string Name { get; private set; }
        public object[] Values { get; private set; }
        public BPTokenDataType DataType { get; private set; }
        public BPTokenType TokenType { get; set; }
        /// <summary>The values as text, a multi-value token's joined by "; ".</summary>
        public string TokenValue { get { return string.Join("; ", Values); } }
    }

    /// <summary>A token added under a name already held replaces the earlier one.</summary>
    public class BPTokenManager : IBPTokenManager
    {
        private readonly Dictionary<string, IBPToken> tokens = new Dictionary<string, IBPToken>();

        public IEnumerable<IBPToken> Tokens { get { return tokens.Values; } }
        public bool IsToken(string name) { return tokens.ContainsKey(name); }
        public IBPToken GetToken(string name) { return tokens[name]; }
        public void AddToken(IBPToken token) { tokens[token.Name] = token; }
    }

    public class BPStatusMessages : IBPStatusMessages
    {
        public readonly List<KeyValuePair<BPStatusMessageType, string>> Messages = new List<KeyValuePair<BPStatusMessageType, string>>();

        public void AddMessage(string text, BPStatusMessageType type)
        {
            Messages.Add(new KeyValuePair<BPStatusMessageType, string>(type, text));
        }
    }

    /// <summary>A configuration read from XML, whitespace and comments skipped, standing on its
    /// first element.</summary>
    public class BPXMLMarkup : IBPXMLMarkup
    {
        public BPXMLMarkup(TextReader xml)
        {
            Reader = XmlReader.Create(xml, new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true });
            Reader.MoveToContent();
        }

        public XmlReader Reader { get; private set; }
        public string GetCurrentElementName() { return Reader.NodeType == XmlNodeType.Element ? Reader.LocalName : string.Empty; }
        public string ReadAttribute(string name) { return Reader.GetAttribute(name); }
    }

    public class BPContext : IBPContext
    {
        public BPContext(IBPDocumentEx document, IBPPageEx page)
        {
            Document = document;
            Page = page;
        }

        public IBPDocumentEx Document { get; private set; }
        public IBPPageEx Page { get; private set; }
    }
}
