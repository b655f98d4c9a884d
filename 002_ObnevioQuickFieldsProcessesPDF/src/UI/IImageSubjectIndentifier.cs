/*
 * Lets an image subject report the name that identifies it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    interface IImageSubjectIndentifier
    {
        string GetSubjectName();
    }
}
