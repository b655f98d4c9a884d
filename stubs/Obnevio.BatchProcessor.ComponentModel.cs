// Replacement of the maker's process SDK (Obnevio.BatchProcessor.ComponentModel), written from what
// the process plug-ins call: the process base class, the configuration reader and the token
// resolver. A token reference in a text is the token's name between percent signs: %Name%.
using System;
using System.Text.RegularExpressions;
using System.Xml;
using BPINTERFACES81Lib;
using BPObjects81;

namespace Obnevio.BatchProcessor.ComponentModel
{
    public abstract class BPProcess
    {
        public string Name { get; set; }
        /// <summary>When set, token names are trimmed of surrounding white space.</summary>
        public bool AutoFormatTokenNames { get; set; }

        public abstract void LoadProperties(IBPXMLMarkup pXMLMarkup);
        public abstract void SaveProperties(IBPXMLMarkup pXMLMarkup);
        protected abstract bool OnProcess(IBPContext context);

        /// <summary>The host's call for one document or page.</summary>
        public bool Execute(IBPContext pContext)
        {
            return OnProcess(pContext);
        }

        /// <summary>An object array makes a multi-value token.</summary>
        protected virtual IBPToken CreateToken(string name, object value, BPTokenDataType tokenType)
        {
            return new BPToken(FormatTokenName(name), value as object[] ?? new object[] { value }, tokenType);
        }

        protected virtual IBPToken CreateToken(string name, string value, BPTokenDataType tokenType)
        {
            return new BPToken(FormatTokenName(name), new object[] { value }, tokenType);
        }

        public IBPToken AddToken(IBPTokenManager tokenManager, string name, object value)
        {
            return AddToken(tokenManager, name, value, value is bool ? BPTokenDataType.bptdtBool : BPTokenDataType.bptdtString, BPTokenType.bpttMetaphase);
        }

        public IBPToken AddToken(IBPTokenManager tokenManager, string name, object value, BPTokenDataType dataType, BPTokenType tokenType)
        {
            string text = value as string;
            IBPToken token = text != null ? CreateToken(name, text, dataType) : CreateToken(name, value, dataType);
            ((BPToken)token).TokenType = tokenType;
            tokenManager.AddToken(token);
            return token;
        }

        public void PrintMessage(string text, IBPStatusMessages messages, BPStatusMessageType type)
        {
            messages.AddMessage(text, type);
        }

        /// <summary>Replaces each token reference with the value of the item's token.</summary>
        public string ResolveTokens(IBPContext context, string input)
        {
            IBPTokenManager tokenManager = context.Document != null ? context.Document.GetTokenManager() : context.Page.GetTokenManager();
            return new BPTokenResolver(tokenManager).ResolveTokens(input);
        }

        private string FormatTokenName(string name)
        {
            return AutoFormatTokenNames ? name.Trim() : name;
        }
    }

    public class BPTokenResolver
    {
        private static readonly Regex TokenReference = new Regex("%([^%]+)%");
        private readonly IBPTokenManager tokenManager;

        public BPTokenResolver(IBPTokenManager tokenManager)
        {
            this.tokenManager = tokenManager;
        }

        /// <summary>References to tokens that do not exist stay as they are.</summary>
        public string ResolveTokens(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            return TokenReference.Replace(input, m => tokenManager.IsToken(m.Groups[1].Value) ? tokenManager.GetToken(m.Groups[1].Value).TokenValue : m.Value);
        }

        /// <summary>
        /// An input that is one reference to a token gives an element per value of that token; any
        /// other input gives one element, resolved, and an empty input none.
        /// </summary>
        public string[] ResolveTokensToArray(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new string[0];
            }
            Match match = TokenReference.Match(input);
            if (match.Value == input && tokenManager.IsToken(match.Groups[1].Value))
            {
                return Array.ConvertAll(tokenManager.GetToken(match.Groups[1].Value).Values, Convert.ToString);
            }
            return new string[] { ResolveTokens(input) };
        }
    }

    /// <summary>
    /// An XmlReader over a process's configuration that moves the markup's own reader, so the
    /// markup always tells the element that this reader stands on.
    /// </summary>
    public class BpXmlReader : XmlReader
    {
        private readonly XmlReader reader;

        public BpXmlReader(IBPXMLMarkup markup)
        {
            reader = markup.Reader;
        }

        public override int AttributeCount { get { return reader.AttributeCount; } }
        public override string BaseURI { get { return reader.BaseURI; } }
        public override int Depth { get { return reader.Depth; } }
        public override bool EOF { get { return reader.EOF; } }
        public override bool IsEmptyElement { get { return reader.IsEmptyElement; } }
        public override string LocalName { get { return reader.LocalName; } }
        public override string NamespaceURI { get { return reader.NamespaceURI; } }
        public override XmlNameTable NameTable { get { return reader.NameTable; } }
        public override XmlNodeType NodeType { get { return reader.NodeType; } }
        public override string Prefix { get { return reader.Prefix; } }
        public override ReadState ReadState { get { return reader.ReadState; } }
        public override string Value { get { return reader.Value; } }
        public override void Close() { reader.Close(); }
        public override string GetAttribute(int i) { return reader.GetAttribute(i); }
        public override string GetAttribute(string name) { return reader.GetAttribute(name); }
        public override string GetAttribute(string name, string namespaceURI) { return reader.GetAttribute(name, namespaceURI); }
        public override string LookupNamespace(string prefix) { return reader.LookupNamespace(prefix); }
        public override bool MoveToAttribute(string name) { return reader.MoveToAttribute(name); }
        public override bool MoveToAttribute(string name, string ns) { return reader.MoveToAttribute(name, ns); }
        public override bool MoveToElement() { return reader.MoveToElement(); }
        public override bool MoveToFirstAttribute() { return reader.MoveToFirstAttribute(); }
        public override bool MoveToNextAttribute() { return reader.MoveToNextAttribute(); }
        public override bool Read() { return reader.Read(); }
        public override bool ReadAttributeValue() { return reader.ReadAttributeValue(); }
        public override void ResolveEntity() { reader.ResolveEntity(); }
    }
}
