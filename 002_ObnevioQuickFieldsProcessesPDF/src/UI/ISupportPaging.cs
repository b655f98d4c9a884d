/*
 * Contract for a control that reports its current page and can move to another page.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    public interface ISupportPaging
    {
        int CurrentPage { get;}
        void UpdateControlBasedOnPage(int page);
    }
}
