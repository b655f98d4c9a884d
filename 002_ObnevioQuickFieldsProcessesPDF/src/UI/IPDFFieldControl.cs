/*
 * Contract for a control that shows the PDFFieldProxyCollection given to Initialize. It raises
 * events when the field selection or field status changes, and lists the selected fields as
 * read-only names. It updates itself from a dictionary that maps each name to a selected flag,
 * together with the name selected last.
 */
using System;

using Obnevio.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Obnevio.QuickFields.Processes.PDF.UI
{
    public interface IPDFFieldControl
    {
        event EventHandler<SelectionChangedEventArgs> FieldsSelectionChanged;
        event EventHandler<FieldsChangedEventArgs> FieldsStatusChanged;
        ReadOnlyCollection<string> SelectedFields { get; }
        bool ReadOnly { get; set; }
        bool AutoResizeColumnWidth { get; }
        void Initialize(PDFFieldProxyCollection pdfFields);
        void UpdateControlBasedOnFieldsSelection(ReadOnlyDictionary<string, Boolean> fieldsSelection, string lastSelected);
        void UpdateVisibleFields(bool adding);
        void BeginEditFieldOnControl();
        int GetDesiredHeight();
        void AdjustColumnWidth();
    }
}
