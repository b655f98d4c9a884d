namespace Obnevio.QuickFields.Processes.PDF
{
    using iTextSharp.text.pdf;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// The form fields of a PDF read through iTextSharp, leaving out the types given. The PDF
    /// stays open until the collection is disposed.
    /// </summary>
    public sealed class PDFFieldCollection : List<PDFField>, IDisposable
    {
        /// <summary>PDFFieldType of each AcroFields.FIELD_TYPE_* value.</summary>
        private static readonly PDFFieldType[] FieldTypes = { PDFFieldType.Unknown, PDFFieldType.PushButton, PDFFieldType.CheckBox, PDFFieldType.RadioButton, PDFFieldType.TextBox, PDFFieldType.ListBox, PDFFieldType.DropDownList, PDFFieldType.Signature };

        private readonly PdfReader reader;

        public PDFFieldCollection(string pdfFile, List<PDFFieldType> typesLeftOut, byte[] password)
        {
            this.reader = new PdfReader(pdfFile, password);
            AcroFields acroFields = this.reader.AcroFields;
            foreach (KeyValuePair<string, AcroFields.Item> entry in acroFields.Fields)
            {
                PDFFieldType type = FieldTypes[acroFields.GetFieldType(entry.Key)];
                if (!typesLeftOut.Contains(type))
                {
                    this.Add(new PDFField(entry.Key, type, entry.Value, acroFields.GetFieldPositions(entry.Key), ReadFieldData(acroFields, entry.Key, type)));
                }
            }
        }

        /// <summary>
        /// A list box's chosen entries; a signature's signer, date, reason, validity and whether
        /// the document changed after it, or null while not signed; any other field's value.
        /// </summary>
        private static object ReadFieldData(AcroFields acroFields, string name, PDFFieldType type)
        {
            switch (type)
            {
                case PDFFieldType.ListBox:
                    return acroFields.GetListSelection(name);
                case PDFFieldType.Signature:
                    if (!acroFields.GetSignatureNames().Contains(name))
                    {
                        return null;
                    }
                    PdfPkcs7 signature = acroFields.VerifySignature(name);
                    return new object[] { signature.SignName, signature.SignDate, signature.Reason, signature.Verify(), !acroFields.SignatureCoversWholeDocument(name) };
                default:
                    return acroFields.GetField(name);
            }
        }

        public void Dispose()
        {
            this.reader.Close();
        }
    }

    /// <summary>A form field of a PDF.</summary>
    public sealed class PDFField
    {
        internal PDFField(string name, PDFFieldType type, AcroFields.Item item, float[] positions, object fieldData)
        {
            this.Name = name;
            this.Type = type;
            // The field's description for users, where it has one.
            PdfString description = item.GetMerged(0).GetAsString(PdfName.Tu);
            this.Caption = description == null ? name : description.ToUnicodeString();
            this.Page = item.GetPage(0);
            this.TabOrder = item.GetTabOrder(0);
            this.FieldData = fieldData;
            this.Bound = new List<RectangleF>();
            // Five numbers a widget: page, left, bottom, right, top.
            for (int i = 0; positions != null && i < positions.Length; i += 5)
            {
                this.Bound.Add(new RectangleF(positions[i + 1], positions[i + 4], positions[i + 3] - positions[i + 1], positions[i + 4] - positions[i + 2]));
            }
        }

        public string Name { get; private set; }
        public string Caption { get; private set; }
        public PDFFieldType Type { get; private set; }
        /// <summary>The page of the field's first widget, from 1.</summary>
        public int Page { get; private set; }
        /// <summary>The place of the field's first widget among its page's annotations.</summary>
        public int TabOrder { get; private set; }
        public object FieldData { get; private set; }
        /// <summary>Each widget's box in PDF space, Top being its upper edge.</summary>
        public List<RectangleF> Bound { get; private set; }
    }
}
