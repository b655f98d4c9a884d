/*
 * Enable or disable state for a field; PDFFormImages creates every field subject as Disable.
 */
using System.Drawing.Drawing2D;
using System.Diagnostics.CodeAnalysis;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    public enum PDFFieldStatus
    {
        Disable,
        Enable
    }
}
