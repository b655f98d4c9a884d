namespace Obnevio.QuickFields.Processes.PDF
{
    using BPINTERFACES81Lib;
    using System.Collections.Generic;

    /// <summary>
    /// The configured fields of a PDF form. A PDF matches them when it has a field of the same
    /// name and type for each.
    /// </summary>
    public class PDFFieldProxyCollection : List<PDFFieldProxy>
    {
        public bool IsMatched { get; set; }

        internal bool MatchToPDFFields(PDFFieldCollection pdfFields)
        {
            this.IsMatched = this.TrueForAll(proxy => pdfFields.Exists(field => field.Name == proxy.Name && field.Type == proxy.Type));
            return this.IsMatched;
        }

        internal void ReadDataFromPDFFields(PDFFieldCollection pdfFields)
        {
            foreach (PDFFieldProxy proxy in this)
            {
                proxy.ReadFieldData(pdfFields.Find(field => field.Name == proxy.Name).FieldData);
            }
        }

        /// <summary>Tokens of the selected fields only.</summary>
        internal void SetTokens(IBPTokenManager tokenManager, ReadPDFProcess process)
        {
            foreach (PDFFieldProxy proxy in this)
            {
                if (proxy.Selected)
                {
                    proxy.SetTokens(tokenManager, process);
                }
            }
        }

        internal void ResolveTokens(IBPContext context, ReadPDFProcess process)
        {
            foreach (PDFFieldProxy proxy in this)
            {
                proxy.Value = process.ResolveToken(context, proxy.Value);
            }
        }
    }
}
