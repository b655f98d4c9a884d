/*
 * Contract for writing a layout to XML and reading it back.
 */
using System.Xml;
using System.Diagnostics.CodeAnalysis;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    public interface ILayoutSerialize
    {
        void SaveLayout(XmlWriter writer);
        void LoadLayout(XmlReader reader);
    }
}
