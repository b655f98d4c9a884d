using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BPINTERFACES81Lib;
using BPObjects81;
using iTextSharp.text.pdf;
using Obnevio.QuickFields.Processes.PDF;
using Xunit;

namespace Tests
{
    public class ReadPDFProcessTests
    {
        private const string Fields = "<PDFField Name='name' Type='TextBox' TokenName='Name' /><PDFField Name='agree' Type='CheckBox' TokenName='Agree' />"
            + "<PDFField Name='size' Type='RadioButton' TokenName='Size' /><PDFField Name='color' Type='DropDownList' TokenName='Color' />"
            + "<PDFField Name='fruits' Type='ListBox' TokenName='Fruits' /><PDFField Name='sig' Type='Signature' TokenName='Sig' />"
            + "<PDFField Name='Other1' Type='TextBox' Selected='false' />";

        private readonly string form = TestPdfs.Form();

        private static ReadPDFProcess Load(string properties, string before = "")
        {
            ReadPDFProcess process = new ReadPDFProcess();
            process.LoadProperties(new BPXMLMarkup(new StringReader("<Process Name='Reader'>" + before + properties + "</Process>")));
            return process;
        }

        private static string Properties(string content, string attributes = "")
        {
            return "<PDFProperties " + attributes + ">" + content + "</PDFProperties>";
        }

        private static BPDocumentEx Run(ReadPDFProcess process, string file)
        {
            BPDocumentEx document = new BPDocumentEx { ElectronicFile = file };
            Assert.True(process.Execute(new BPContext(document, null)));
            return document;
        }

        private static BPPageEx RunPage(ReadPDFProcess process, string documentFile)
        {
            BPPageEx page = new BPPageEx();
            page.GetTokenManager().AddToken(new BPToken("Document Edoc", new object[] { documentFile }, BPTokenDataType.bptdtString));
            Assert.True(process.Execute(new BPContext(null, page)));
            return page;
        }

        private static List<string> Messages(IBPStatusMessages messages)
        {
            return ((BPStatusMessages)messages).Messages.Select(m => m.Key + ": " + m.Value).ToList();
        }

        [Fact]
        public void DocumentPassPublishesATokenPerSelectedFieldWithItsValue()
        {
            IBPTokenManager tokens = Run(Load(Properties(Fields)), form).GetTokenManager();

            Assert.Equal("True", tokens.GetToken("PDF Form Matched").TokenValue);
            Assert.Equal(true, tokens.GetToken("Agree").Values[0]);
            Assert.Equal(new[] { "Alice", "L", "Blue" }, new[] { "Name", "Size", "Color" }.Select(n => tokens.GetToken(n).TokenValue));
            Assert.Equal(new object[] { "Apple", "Pear" }, tokens.GetToken("Fruits").Values);
            Assert.All(new[] { "Signer", "Sign Date", "Sign Reason", "Is Valid", "Is Modified" }, d => Assert.Equal("", tokens.GetToken("Sig " + d).TokenValue));
            Assert.False(tokens.IsToken("Other1"));

            tokens = Run(Load(Properties(Fields)), TestPdfs.Signed(form)).GetTokenManager();
            Assert.Equal(new[] { "Tester", "Approved", "True", "False" }, new[] { "Signer", "Sign Reason", "Is Valid", "Is Modified" }.Select(d => tokens.GetToken("Sig " + d).TokenValue));
            Assert.IsType<DateTime>(tokens.GetToken("Sig Sign Date").Values[0]);
        }

        [Fact]
        public void UnmatchedPdfGivesMatchFalseAndEmptyTokensAndLogsTheMatchTokenOnly()
        {
            BPDocumentEx document = Run(Load(Properties(Fields + "<PDFField Name='missing' Type='TextBox' />")), form);

            Assert.Equal("False", document.GetTokenManager().GetToken("PDF Form Matched").TokenValue);
            Assert.Equal("", document.GetTokenManager().GetToken("Name").TokenValue);
            Assert.Equal(new[] { "bpsmItem: Token PDF Form Matched: False" }, Messages(document.GetStatusMessages()));
        }

        [Fact]
        public void GroupsOrderTheirFieldsAndWarnOfIndexAndRegexFaults()
        {
            IBPTokenManager documentTokens = new BPDocumentEx().GetTokenManager();
            ReadPDFProcess process = Load(Properties(Fields + "<PDFFieldGroups>"
                + "<PDFFieldGroup Name='Indexed' Regex='Item ?(\\d)' IsGlobal='true' />"
                + "<PDFFieldGroup Name='OnPage2' Regex='Item ?(\\d)' Page='2' />"
                + "<PDFFieldGroup Name='Ordered' Regex='Item ?\\d' IsGlobal='true' />"
                + "<PDFFieldGroup Name='Duplicate' Regex='(?:Item|Other)(\\d)' IsGlobal='true' />"
                + "<PDFFieldGroup Name='Invalid' Regex='^(\\D)' IsGlobal='true' />"
                + "<PDFFieldGroup Name='Broken' Regex='Item(' IsGlobal='true' />"
                + "<PDFFieldGroup Name='Paired' Regex='Item ?(\\d)' IsGlobal='true' Value='%Names%' />"
                + "</PDFFieldGroups>"));
            BPDocumentEx document = new BPDocumentEx { ElectronicFile = form };
            document.GetTokenManager().AddToken(new BPToken("Names", new object[] { "x", "y" }, BPTokenDataType.bptdtString));

            Assert.True(process.Execute(new BPContext(document, null)));

            IBPTokenManager tokens = document.GetTokenManager();
            Assert.Equal("a; b; c", tokens.GetToken("Indexed").TokenValue);
            Assert.Equal("a", tokens.GetToken("OnPage2").TokenValue);
            Assert.Equal("c; b; a", tokens.GetToken("Ordered").TokenValue);
            Assert.Equal("c; d; b", tokens.GetToken("Duplicate").TokenValue);
            Assert.Empty(tokens.GetToken("Broken").Values);
            Assert.Equal("a; b", tokens.GetToken("Paired").TokenValue);
            List<string> warnings = Messages(document.GetStatusMessages()).Where(m => m.StartsWith("bpsmWarning")).ToList();
            Assert.Equal(4, warnings.Count);
            Assert.Contains("Ordered: the regular expression captures no index", warnings[0]);
            Assert.Contains("Duplicate: field Item1 (Item1) repeats an index", warnings[1]);
            Assert.Contains("Invalid: field name (n) has no valid index", warnings[2]);
            Assert.StartsWith("bpsmWarning: Field group Broken: the regular expression is not valid", warnings[3]);
        }

        [Fact]
        public void LoadedPostProcessMakesEveryFieldReadOnlyOrFlattensTheForm()
        {
            ReadPDFProcess process = Load(Properties(Fields), "<PageRange From='1' /><PDFPostProcess>1</PDFPostProcess>");
            Assert.Equal("Reader", process.Name);
            Run(process, form);
            AcroFields fields = new PdfReader(form).AcroFields;
            Assert.Equal(10, fields.Fields.Count);
            Assert.All(fields.Fields.Values, item => Assert.Equal(1, item.GetMerged(0).GetAsNumber(PdfName.Ff).IntValue & 1));

            Run(Load(Properties(Fields), "<PDFPostProcess>2</PDFPostProcess>"), form);
            Assert.Empty(new PdfReader(form).AcroFields.Fields);
        }

        [Fact]
        public void BrokenConfigurationThrowsAndRefusesEveryLaterItem()
        {
            ReadPDFProcess process = new ReadPDFProcess();
            COMException error = Assert.Throws<COMException>(() => process.LoadProperties(new BPXMLMarkup(new StringReader("<Process><PDFPostProcess>x</PDFPostProcess></Process>"))));

            Assert.Equal(unchecked((int)0x80040001), error.ErrorCode);
            Assert.False(process.Execute(new BPContext(new BPDocumentEx { ElectronicFile = form }, null)));
        }

        [Fact]
        public void PagePassReplaysTheDocumentTokensOnlyOnPagesOfTheSamePdf()
        {
            ReadPDFProcess process = Load(Properties(Fields));
            Run(process, form);

            Assert.Equal("Alice", RunPage(process, form.ToUpperInvariant()).GetTokenManager().GetToken("Name").TokenValue);
            IBPTokenManager other = RunPage(process, "other.pdf").GetTokenManager();
            Assert.Equal("False", other.GetToken("PDF Form Matched").TokenValue);
            Assert.Equal("", other.GetToken("Name").TokenValue);
        }

        [Fact]
        public void DocumentThatIsNotAPdfGetsUnmatchedTokensWhateverTheCaseOfItsSuffix()
        {
            ReadPDFProcess process = Load(Properties(Fields));
            IBPTokenManager tokens = Run(process, "scan.tif").GetTokenManager();
            Assert.Equal("False", tokens.GetToken("PDF Form Matched").TokenValue);
            Assert.Equal("", tokens.GetToken("Name").TokenValue);

            string upperCase = Path.ChangeExtension(form, ".PDF");
            File.Copy(form, upperCase);
            Assert.Equal("Alice", Run(process, upperCase).GetTokenManager().GetToken("Name").TokenValue);
        }

        [Fact]
        public void NoConfiguredFieldsWarnsOnEveryItem()
        {
            ReadPDFProcess process = Load(Properties(""));
            string warning = "bpsmWarning: No master PDF form is configured: no form fields are read.";

            Assert.Contains(warning, Messages(Run(process, form).GetStatusMessages()));
            Assert.Contains(warning, Messages(RunPage(process, form).GetStatusMessages()));
        }

        [Fact]
        public void PasswordProtectedPdfIsReadWithTheConfiguredPassword()
        {
            string locked = TestPdfs.Form("secret");

            IBPTokenManager tokens = Run(Load(Properties(Fields, "HasPassword='true' Password='secret'")), locked).GetTokenManager();

            Assert.Equal("Alice", tokens.GetToken("Name").TokenValue);
        }

        [Fact]
        public void FieldTypeDisplayNamesComeFromTheResources()
        {
            DisplayNameAttribute name = (DisplayNameAttribute)Attribute.GetCustomAttribute(typeof(PDFFieldType).GetField("DropDownList"), typeof(DisplayNameAttribute));

            Assert.Equal("Drop-Down List", name.DisplayName);
        }
    }
}
