namespace Obnevio.QuickFields.Processes.PDF
{
    using BPINTERFACES81Lib;
    using System.Collections.Generic;

    /// <summary>
    /// A configured form field: the process reads the PDF field of the same name into it and
    /// publishes what it read as tokens. Each field type has its own proxy, the one that the
    /// EnumDesigner attribute of its PDFFieldType names.
    /// </summary>
    public abstract class PDFFieldProxy
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public PDFFieldType Type { get; set; }
        public int Page { get; set; }
        public int TabOrder { get; set; }
        public string TokenName { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// The configured value, which may hold token references; they are resolved on the
        /// clones of each document pass.
        /// </summary>
        public string Value { get; set; }
        /// <summary>What was read from the PDF field; null until read.</summary>
        public object FieldData { get; private set; }

        public PDFFieldProxy Clone()
        {
            return (PDFFieldProxy)this.MemberwiseClone();
        }

        /// <summary>Takes the PDF field's data as PDFFieldCollection read it.</summary>
        internal virtual void ReadFieldData(object fieldData)
        {
            this.FieldData = fieldData;
        }

        /// <summary>One token under TokenName, empty while nothing was read.</summary>
        internal virtual void SetTokens(IBPTokenManager tokenManager, ReadPDFProcess process)
        {
            process.CreateToken(tokenManager, this.TokenName, this.FieldData ?? string.Empty);
        }
    }

    public class PDFTextBoxFieldProxy : PDFFieldProxy
    {
    }

    /// <summary>The chosen entry's value.</summary>
    public class PDFDropDownListFieldProxy : PDFFieldProxy
    {
    }

    /// <summary>Checked unless the field's value is empty or Off.</summary>
    public class PDFCheckBoxFieldProxy : PDFFieldProxy
    {
        internal override void ReadFieldData(object fieldData)
        {
            string value = fieldData as string;
            base.ReadFieldData(!string.IsNullOrEmpty(value) && value != "Off");
        }
    }

    /// <summary>The chosen option's value; Off, no option chosen, reads as empty.</summary>
    public class PDFRadioButtonsFieldProxy : PDFFieldProxy
    {
        internal override void ReadFieldData(object fieldData)
        {
            base.ReadFieldData("Off".Equals(fieldData) ? string.Empty : fieldData);
        }
    }

    /// <summary>The chosen entries, published as one multi-value token.</summary>
    public class PDFListBoxFieldProxy : PDFFieldProxy
    {
        internal override void ReadFieldData(object fieldData)
        {
            base.ReadFieldData(new List<object>((string[])fieldData));
        }

        internal override void SetTokens(IBPTokenManager tokenManager, ReadPDFProcess process)
        {
            process.AddMVToken(tokenManager, this.TokenName, (List<object>)this.FieldData ?? new List<object> { string.Empty });
        }
    }

    /// <summary>
    /// A signature's signer, date, reason, validity and whether the document changed after it,
    /// published as a token each; empty while the field is not signed.
    /// </summary>
    public class PDFSignatureFieldProxy : PDFFieldProxy
    {
        internal override void SetTokens(IBPTokenManager tokenManager, ReadPDFProcess process)
        {
            // In the order in which PDFFieldCollection reads them.
            string[] details = { Resources.PDFSignature_Signer, Resources.PDFSignature_SignDate, Resources.PDFSignature_SignReason, Resources.PDFSignature_IsValid, Resources.PDFSignature_IsModified };
            object[] data = this.FieldData as object[];
            for (int i = 0; i < details.Length; i++)
            {
                process.CreateToken(tokenManager, string.Format(Resources.SignatureTokenNameFmt, this.TokenName, details[i]), data == null ? string.Empty : data[i]);
            }
        }
    }

    internal static class PDFFieldProxyFactory
    {
        /// <summary>A proxy of the class that the type's EnumDesigner attribute names.</summary>
        internal static PDFFieldProxy CreatePDFFieldProxy(string name, string caption, PDFFieldType type, int page, int tabOrder)
        {
            Obnevio.ComponentModel.EnumDesignerAttribute designer = (Obnevio.ComponentModel.EnumDesignerAttribute)System.Attribute.GetCustomAttribute(typeof(PDFFieldType).GetField(type.ToString()), typeof(Obnevio.ComponentModel.EnumDesignerAttribute));
            PDFFieldProxy proxy = (PDFFieldProxy)System.Activator.CreateInstance(designer.DesignerType);
            proxy.Name = name;
            proxy.Caption = caption;
            proxy.Type = type;
            proxy.Page = page;
            proxy.TabOrder = tabOrder;
            return proxy;
        }
    }
}
