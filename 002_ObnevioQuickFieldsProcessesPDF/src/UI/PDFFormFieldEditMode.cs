using System;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    /// <summary>
    /// Enum for the available working modes of the PDF form field control
    /// </summary>
    public enum PDFFormFieldEditMode
    {
        /// <summary>
        /// The mode for editing existing fields.
        /// </summary>
        ForFieldReader,
        /// <summary>
        /// The mode for add fields on PDF.
        /// </summary>
        ForFieldAdding
    }
}
