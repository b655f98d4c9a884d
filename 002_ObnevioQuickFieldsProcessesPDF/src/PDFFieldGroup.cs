namespace Obnevio.QuickFields.Processes.PDF
{
    using System.Collections.Generic;

    /// <summary>
    /// Fields whose caption matches Regex, on Page unless the group is global, published as one
    /// multi-value token under Name.
    /// </summary>
    public class PDFFieldGroup
    {
        public string Name { get; set; }
        public string Regex { get; set; }
        public int Page { get; set; }
        public bool IsGlobal { get; set; }
        /// <summary>The configured value; token references resolve to one value each.</summary>
        public string Value { get; set; }
        /// <summary>Value resolved in the current document pass.</summary>
        internal List<string> Values { get; set; }
        /// <summary>The group's fields read in the current document pass, in order.</summary>
        internal List<PDFFieldProxy> Results { get; set; }
    }
}
