using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Tests
{
    /// <summary>Writes the PDFs the tests read.</summary>
    internal static class TestPdfs
    {
        internal static readonly byte[] AttachedFile = System.Text.Encoding.ASCII.GetBytes("attached data");

        /// <summary>Two letter-size pages of text; page 1 holds a note, a highlight and a file
        /// attachment.</summary>
        internal static string TwoPages()
        {
            string path = Path.GetTempFileName();
            Document document = new Document(PageSize.Letter);
            PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            document.Open();
            document.Add(new Paragraph("Hello import"));
            writer.AddAnnotation(PdfAnnotation.CreateText(writer, new Rectangle(72, 600, 92, 620), "Note", "A note", false, "Comment"));
            writer.AddAnnotation(PdfAnnotation.CreateMarkup(writer, new Rectangle(72, 700, 300, 720), "Marked", PdfAnnotation.MARKUP_HIGHLIGHT, new float[] { 72, 720, 300, 720, 72, 700, 300, 700 }));
            writer.AddAnnotation(PdfAnnotation.CreateFileAttachment(writer, new Rectangle(400, 600, 420, 620), "A file", AttachedFile, "data.txt", "data.txt"));
            document.NewPage();
            document.Add(new Paragraph("Second page"));
            document.Close();
            return path;
        }

        /// <summary>
        /// A two-page form. Page 1: text box name (Alice), check box agree (checked), radio
        /// buttons size (L of S and L), drop-down color (Blue), list box fruits (Apple and Pear
        /// chosen), signature sig (not signed), then text boxes Item2 (c), Other1 (d) and Item1
        /// (b). Page 2: text box Item0 (a), its caption "Item 0". A password opens it when given.
        /// </summary>
        internal static string Form(string password = null)
        {
            string path = Path.GetTempFileName() + ".pdf";
            MemoryStream form = new MemoryStream();
            Document document = new Document(PageSize.Letter);
            PdfWriter writer = PdfWriter.GetInstance(document, form);
            document.Open();
            writer.AddAnnotation(new TextField(writer, Box(0), "name") { Text = "Alice" }.GetTextField());
            writer.AddAnnotation(new RadioCheckField(writer, Box(1), "agree", "Yes") { Checked = true }.CheckField);
            RadioCheckField small = new RadioCheckField(writer, Box(2), "size", "S");
            RadioCheckField large = new RadioCheckField(writer, Box(3), "size", "L") { Checked = true };
            PdfFormField size = large.GetRadioGroup(true, false);
            size.AddKid(small.RadioField);
            size.AddKid(large.RadioField);
            writer.AddAnnotation(size);
            writer.AddAnnotation(new TextField(writer, Box(4), "color") { Choices = new[] { "Red", "Blue" }, ChoiceSelection = 1 }.GetComboField());
            writer.AddAnnotation(new TextField(writer, Box(5), "fruits") { Choices = new[] { "Apple", "Pear", "Plum" } }.GetListField());
            PdfFormField signature = PdfFormField.CreateSignature(writer);
            signature.FieldName = "sig";
            signature.SetWidget(Box(6), PdfAnnotation.HighlightInvert);
            writer.AddAnnotation(signature);
            writer.AddAnnotation(new TextField(writer, Box(7), "Item2") { Text = "c" }.GetTextField());
            writer.AddAnnotation(new TextField(writer, Box(8), "Other1") { Text = "d" }.GetTextField());
            writer.AddAnnotation(new TextField(writer, Box(9), "Item1") { Text = "b" }.GetTextField());
            document.NewPage();
            PdfFormField item0 = new TextField(writer, Box(0), "Item0") { Text = "a" }.GetTextField();
            item0.UserName = "Item 0";
            writer.AddAnnotation(item0);
            document.Close();

            PdfReader reader = new PdfReader(form.ToArray());
            using (FileStream output = new FileStream(path, FileMode.Create))
            {
                PdfStamper stamper = new PdfStamper(reader, output);
                stamper.AcroFields.SetListSelection("fruits", new[] { "Apple", "Pear" });
                if (password != null)
                {
                    stamper.SetEncryption(System.Text.Encoding.ASCII.GetBytes(password), null, PdfWriter.ALLOW_PRINTING, PdfWriter.STRENGTH128BITS);
                }
                stamper.Close();
            }
            return path;
        }

        /// <summary>The box of the nth field on a page: 200 by 20 points, 30 apart from the top.</summary>
        internal static Rectangle Box(int n)
        {
            return new Rectangle(72, 700 - 30 * n, 272, 720 - 30 * n);
        }

        /// <summary>A copy of the form with its field sig signed by a new self-signed certificate
        /// of CN=Tester, for the reason Approved.</summary>
        internal static string Signed(string form)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            X509V3CertificateGenerator certificate = new X509V3CertificateGenerator();
            X509Name tester = new X509Name("CN=Tester");
            certificate.SetSerialNumber(BigInteger.One);
            certificate.SetIssuerDN(tester);
            certificate.SetSubjectDN(tester);
            certificate.SetNotBefore(System.DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(System.DateTime.UtcNow.AddDays(1));
            certificate.SetPublicKey(pair.Public);
            string path = form + ".signed.pdf";
            using (FileStream output = new FileStream(path, FileMode.Create))
            {
                PdfStamper stamper = PdfStamper.CreateSignature(new PdfReader(form), output, '\0');
                stamper.SignatureAppearance.SetCrypto(pair.Private, new[] { certificate.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private)) }, null, PdfSignatureAppearance.WincerSigned);
                stamper.SignatureAppearance.Reason = "Approved";
                stamper.SignatureAppearance.SetVisibleSignature("sig");
                stamper.Close();
            }
            return path;
        }
    }
}
