/*
 * The interaction modes of an image control: none, pan, or select.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Diagnostics.CodeAnalysis;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    public enum ImageControlMode
    {
        None,
        PanMode,
        SelectMode
    }
}
