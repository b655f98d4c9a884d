namespace Obnevio.QuickFields.Processes.PDF
{
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// The configured form: its fields, its field groups and the password that opens it. In XML:
    /// <code>
    /// &lt;PDFProperties HasPassword="true" Password="secret"&gt;
    ///   &lt;PDFField Name="name" Caption="Name" Type="TextBox" Page="1" TabOrder="0" TokenName="Name" Selected="true" Value="" /&gt;
    ///   &lt;PDFFieldGroups&gt;
    ///     &lt;PDFFieldGroup Name="Items" Regex="Item(\d+)" Page="1" IsGlobal="false" Value="" /&gt;
    ///   &lt;/PDFFieldGroups&gt;
    /// &lt;/PDFProperties&gt;
    /// </code>
    /// </summary>
    public class PDFProperties
    {
        public PDFProperties()
        {
            this.PDFFields = new PDFFieldProxyCollection();
            this.PDFGroups = new List<PDFFieldGroup>();
        }

        public PDFFieldProxyCollection PDFFields { get; private set; }
        public List<PDFFieldGroup> PDFGroups { get; private set; }
        /// <summary>Null when the form has no password.</summary>
        public byte[] PasswordBytes { get; private set; }

        /// <summary>Reads the PDFProperties element that the reader stands on, and moves past it.</summary>
        internal void ReadXml(XmlReader reader)
        {
            XElement properties = (XElement)XNode.ReadFrom(reader);
            if (properties.Name != SR.XmlElementPDFProperties)
            {
                throw new XmlException("Expected " + SR.XmlElementPDFProperties + ", found " + properties.Name);
            }
            if ((bool?)properties.Attribute(SR.XmlAttributeHasPassword) == true)
            {
                this.PasswordBytes = Encoding.UTF8.GetBytes((string)properties.Attribute("Password"));
            }
            foreach (XElement field in properties.Elements("PDFField"))
            {
                string name = (string)field.Attribute("Name");
                PDFFieldProxy proxy = PDFFieldProxyFactory.CreatePDFFieldProxy(name, (string)field.Attribute("Caption") ?? name,
                    (PDFFieldType)System.Enum.Parse(typeof(PDFFieldType), (string)field.Attribute("Type")), (int?)field.Attribute("Page") ?? 1, (int?)field.Attribute("TabOrder") ?? 0);
                proxy.TokenName = (string)field.Attribute("TokenName") ?? name;
                proxy.Selected = (bool?)field.Attribute("Selected") ?? true;
                proxy.Value = (string)field.Attribute("Value");
                this.PDFFields.Add(proxy);
            }
            foreach (XElement group in properties.Elements(SR.XmlElementPDFGroups).Elements("PDFFieldGroup"))
            {
                this.PDFGroups.Add(new PDFFieldGroup
                {
                    Name = (string)group.Attribute("Name"),
                    Regex = (string)group.Attribute("Regex"),
                    Page = (int?)group.Attribute("Page") ?? 1,
                    IsGlobal = (bool?)group.Attribute("IsGlobal") ?? false,
                    Value = (string)group.Attribute("Value")
                });
            }
        }
    }
}
