namespace Obnevio.QuickFields.Processes.PDF
{
    internal static class PDFUtility
    {
        /// <summary>The token that tells whether the PDF matched the configured form.</summary>
        internal static string PDFMatchTokenName
        {
            get { return Resources.PDFMatchTokenName; }
        }

        internal static void SetFieldValue(PDFFieldProxy proxy, string value)
        {
            proxy.Value = value;
        }
    }
}
