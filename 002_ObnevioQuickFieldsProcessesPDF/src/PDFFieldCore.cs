/*
 * Enumerations shared by the PDF field code. PDFFieldType lists the field kinds, and most of them
 * are tied through EnumDesigner to a proxy type derived from PDFFieldProxy. PDFFieldResult names
 * the outcomes of a field check. PDFFieldProxyCompareOptions holds flags that choose what two
 * field proxies are compared by.
 */
using System;
using System.Diagnostics.CodeAnalysis;


namespace Obnevio.QuickFields.Processes.PDF
{
    public enum PDFFieldType
    {
        [SRDisplayName("PDFFieldType_TextBox")]
        [Obnevio.ComponentModel.EnumDesigner(typeof(PDFTextBoxFieldProxy), typeof(PDFFieldProxy))]
        TextBox,
        /// <summary>
        /// PushButton has no EnumDesigner attribute, so unlike TextBox, CheckBox, RadioButton,
        /// DropDownList, ListBox and Signature it is tied to no proxy type.
        /// </summary>
        [SRDisplayName("PDFFieldType_PushButton")]
        PushButton,
        [SRDisplayName("PDFFieldType_CheckBox")]
        [Obnevio.ComponentModel.EnumDesigner(typeof(PDFCheckBoxFieldProxy), typeof(PDFFieldProxy))]
        CheckBox,
        [Obnevio.ComponentModel.EnumDesigner(typeof(PDFRadioButtonsFieldProxy), typeof(PDFFieldProxy))]
        [SRDisplayName("PDFFieldType_RadioButton")]
        RadioButton,
        [SRDisplayName("PDFFieldType_DropDownList")]
        [Obnevio.ComponentModel.EnumDesigner(typeof(PDFDropDownListFieldProxy), typeof(PDFFieldProxy))]
        DropDownList,
        [SRDisplayName("PDFFieldType_ListBox")]
        [Obnevio.ComponentModel.EnumDesigner(typeof(PDFListBoxFieldProxy), typeof(PDFFieldProxy))]
        ListBox,
        [SRDisplayName("PDFFieldType_Signature")]
        [Obnevio.ComponentModel.EnumDesigner(typeof(PDFSignatureFieldProxy), typeof(PDFFieldProxy))]
        Signature,
        [SRDisplayName("PDFFieldType_Unknown")]
        Unknown = 0xff
    }

    public enum PDFFieldResult
    {
        InvalidRegEx,
        DuplicateIndex,
        InvalidIndex,
        NoIndex,
        UnknownError
    }

    [Flags]
    public enum PDFFieldProxyCompareOptions
    {
        /// <summary>
        /// Because FieldCaption is 0, it is the value when no flag is set, and OR-ing it with the
        /// other flags changes nothing.
        /// </summary>
        FieldCaption = 0,
        FieldTokenName = 1,
        FieldTabOrder = 2
    }
}
