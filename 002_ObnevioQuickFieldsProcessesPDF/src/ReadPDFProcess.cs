namespace Obnevio.QuickFields.Processes.PDF
{
    using BPINTERFACES81Lib;
    using iTextSharp.text.pdf;
    using Obnevio.BatchProcessor.ComponentModel;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    /// <summary>
    /// COM-visible batch process that reads form fields from a PDF. It runs once per document,
    /// reading the file and caching the tokens it creates. It also runs once per page, where it
    /// replays that cache when the page belongs to the same PDF.
    /// </summary>
    [Guid("6D1FC0DD-1293-4906-AB01-FDD36B9D5803"), ComVisible(true), ClassInterface(ClassInterfaceType.None), ProgId("QFReadPDFFields.BPProcessEx.1")]
    public class ReadPDFProcess : BPProcess, IBPProcessEx
    {
        private bool addTokenMessages;
        /// <summary>
        /// Every token created during a document pass, replayed onto page token managers. Null
        /// until the first document pass.
        /// </summary>
        private List<IBPToken> cachedTokens;
        /// <summary>
        /// Path of the PDF read in the last document pass. Null when that document was not a PDF or
        /// a page did not match it.
        /// </summary>
        private string currentPDFPath;
        /// <summary>
        /// Set when loading properties fails; every later item is then refused until properties
        /// load again.
        /// </summary>
        private bool loadError;
        private PDFPostProcessType postProcessType;
        private IBPStatusMessages statusMessages;
        private PDFProperties options = new PDFProperties();

        public ReadPDFProcess()
        {
            base.AutoFormatTokenNames = true;
        }

        /// <summary>
        /// Every token is also recorded in the cache, if one exists, and logged while
        /// addTokenMessages is set.
        /// </summary>
        protected override IBPToken CreateToken(string name, object value, BPTokenDataType tokenType)
        {
            IBPToken token = base.CreateToken(name, value, tokenType);
            if (this.cachedTokens != null)
            {
                this.cachedTokens.Add(token);
            }
            if (this.addTokenMessages)
            {
                base.PrintMessage(string.Format(Resources.TokenMessageFormat, name, value), this.statusMessages, BPStatusMessageType.bpsmItem);
            }
            return token;
        }

        protected override IBPToken CreateToken(string name, string value, BPTokenDataType tokenType)
        {
            IBPToken token = base.CreateToken(name, value, tokenType);
            if (this.cachedTokens != null)
            {
                this.cachedTokens.Add(token);
            }
            if (this.addTokenMessages)
            {
                base.PrintMessage(string.Format(Resources.TokenMessageFormat, name, value), this.statusMessages, BPStatusMessageType.bpsmItem);
            }
            return token;
        }

        private void CreateAllTokens(PDFFieldProxyCollection fields, IBPTokenManager tokenManager)
        {
            // The match token is always logged; field and group tokens are logged only when the
            // PDF matched the configured form.
            this.addTokenMessages = true;
            this.AddToken(tokenManager, PDFUtility.PDFMatchTokenName, fields.IsMatched, BPTokenDataType.bptdtBool, BPTokenType.bpttPredefine);
            this.addTokenMessages = fields.IsMatched;
            fields.SetTokens(tokenManager, this);
            foreach (PDFFieldGroup group in this.options.PDFGroups)
            {
                this.CreateGroupToken(tokenManager, fields, group);
            }
        }

        internal IBPToken AddMVToken(IBPTokenManager tokenManager, string name, List<object> value)
        {
            return this.AddToken(tokenManager, name, value.ToArray(), BPTokenDataType.bptdtString, BPTokenType.bpttMetaphase);
        }

        private void CreateGroupToken(IBPTokenManager tokenManager, PDFFieldProxyCollection fields, PDFFieldGroup group)
        {
            List<object> list;
            // An unmatched PDF, or a group with no results, still yields a one-entry list holding
            // an empty string, so the token exists for later steps.
            if (fields.IsMatched && (group.Results != null))
            {
                list = new List<object>(group.Results.Count);
                foreach (PDFFieldProxy proxy in group.Results)
                {
                    object fieldData = proxy.FieldData;
                    // Null data becomes an empty string so each entry keeps its field's position.
                    if (fieldData == null)
                    {
                        list.Add(string.Empty);
                    }
                    else
                    {
                        list.Add(fieldData);
                    }
                }
            }
            else
            {
                list = new List<object> { string.Empty };
            }
            this.AddMVToken(tokenManager, group.Name, list);
        }

        internal IBPToken CreateToken(IBPTokenManager tokenManager, string name, object value)
        {
            return base.AddToken(tokenManager, name, value);
        }

        /// <summary>
        /// Collects the fields whose caption matches the group's regex, ordered by the number in
        /// the first capture group that parses as a non-negative integer. Example: pattern
        /// Item(\d+) on captions Item2, Item0, Item1 gives the order 0, 1, 2. Without a capture
        /// group, or after a duplicate number, the group falls back to page then tab order. Returns
        /// false with a warning when the regex throws.
        /// </summary>
        private bool ExtractGroupFields(PDFFieldGroup group, PDFFieldCollection fields, out List<KeyValuePair<int, PDFField>> results, IBPStatusMessages messages)
        {
            results = new List<KeyValuePair<int, PDFField>>();
            try
            {
                Regex regex = new Regex(group.Regex);
                string invalidIndexMessage = null;
                // Group 0 is the whole match, so more than one group number means the pattern has
                // a capture group.
                bool useIndexOrder = regex.GetGroupNumbers().Length > 1;
                if (!useIndexOrder)
                {
                    this.PrintErrorMessage(messages, group.Name, string.Empty, string.Empty, PDFFieldResult.NoIndex, true);
                }
                foreach (PDFField field in fields)
                {
                    // Non-global groups take only fields on their own page.
                    if (!group.IsGlobal && (group.Page != field.Page))
                    {
                        continue;
                    }
                    Match match = regex.Match(field.Caption);
                    if (!match.Success)
                    {
                        continue;
                    }
                    int index = -1;
                    if (useIndexOrder)
                    {
                        int groupNumber;
                        // The first group that parses to a non-negative integer wins. TryParse
                        // sets 0 on failure, so index is put back to -1 after each miss.
                        for (groupNumber = 1; groupNumber < match.Groups.Count; groupNumber++)
                        {
                            if (int.TryParse(match.Groups[groupNumber].Value, out index))
                            {
                                if (index >= 0)
                                {
                                    break;
                                }
                                index = -1;
                                continue;
                            }
                            index = -1;
                        }
                        // The first caption without a usable number only prepares the message. A
                        // second one prints it and switches the group to page/tab order, and later
                        // fields are no longer parsed.
                        if (index == -1)
                        {
                            if (invalidIndexMessage == null)
                            {
                                invalidIndexMessage = this.MakeErrorMessage(group.Name, field.Caption, match.Value, PDFFieldResult.InvalidIndex);
                            }
                            else
                            {
                                base.PrintMessage(invalidIndexMessage, messages, BPStatusMessageType.bpsmWarning);
                                useIndexOrder = false;
                            }
                        }
                        else
                        {
                            Predicate<KeyValuePair<int, PDFField>> sameIndex = delegate (KeyValuePair<int, PDFField> x)
                            {
                                return x.Key == index;
                            };
                            // A repeated index makes index order ambiguous, so the whole group
                            // switches to page/tab order.
                            if (results.FindIndex(sameIndex) != -1)
                            {
                                this.PrintErrorMessage(messages, group.Name, field.Caption, match.Value, PDFFieldResult.DuplicateIndex, true);
                                index = -1;
                                useIndexOrder = false;
                            }
                        }
                    }
                    // Fields are kept even without an index; they carry -1.
                    results.Add(new KeyValuePair<int, PDFField>(index, field));
                }
                if (useIndexOrder)
                {
                    results.Sort(delegate (KeyValuePair<int, PDFField> firstPair, KeyValuePair<int, PDFField> nextPair)
                    {
                        return firstPair.Key.CompareTo(nextPair.Key);
                    });
                }
                else
                {
                    // Page first, then tab order within the page.
                    results.Sort(delegate (KeyValuePair<int, PDFField> firstPair, KeyValuePair<int, PDFField> nextPair)
                    {
                        int pageOrder = firstPair.Value.Page.CompareTo(nextPair.Value.Page);
                        if (pageOrder == 0)
                        {
                            return firstPair.Value.TabOrder.CompareTo(nextPair.Value.TabOrder);
                        }
                        return pageOrder;
                    });
                }
                return true;
            }
            catch (Exception exception)
            {
                this.PrintErrorMessage(messages, group.Name, string.Empty, exception.Message, PDFFieldResult.InvalidRegEx, true);
                return false;
            }
        }

        /// <summary>
        /// Each check looks at the element the reader stopped on. Process, PageRange and
        /// PDFPostProcess are each optional, but they must appear in this order and before the
        /// PDFProperties content.
        /// </summary>
        public override void LoadProperties(IBPXMLMarkup pXMLMarkup)
        {
            try
            {
                BpXmlReader reader = new BpXmlReader(pXMLMarkup);
                if (pXMLMarkup.GetCurrentElementName() == "Process")
                {
                    base.Name = pXMLMarkup.ReadAttribute("Name");
                    reader.Read();
                }
                if (pXMLMarkup.GetCurrentElementName() == "PageRange")
                {
                    // The page range is skipped, not stored.
                    reader.Read();
                }
                if (pXMLMarkup.GetCurrentElementName() == "PDFPostProcess")
                {
                    // Stored as an integer; 0, 1 and 2 map to the PDFPostProcessType members in
                    // declaration order.
                    this.postProcessType = (PDFPostProcessType) reader.ReadElementContentAsInt();
                }
                // The defaults are replaced before reading, so a read that throws leaves partial
                // options behind.
                this.options = new PDFProperties();
                this.options.ReadXml(reader);
                this.loadError = false;
            }
            catch (Exception exception)
            {
                // Remembered so OnProcess refuses every item instead of running with half-loaded
                // options.
                this.loadError = true;
                throw new COMException(exception.Message, unchecked((int) 0x80040001L));
            }
        }

        protected override bool OnProcess(IBPContext context)
        {
            if (this.loadError)
            {
                return false;
            }
            try
            {
                IBPTokenManager tokenManager = null;
                this.statusMessages = null;
                if (context.Document != null)
                {
                    // A fresh cache for each document, filled by CreateToken during this pass.
                    this.cachedTokens = new List<IBPToken>();
                    tokenManager = context.Document.GetTokenManager();
                    this.statusMessages = context.Document.GetStatusMessages();
                    string electronicFile = context.Document.ElectronicFile;
                    // The suffix test ignores case, so ".PDF" is a PDF too. A null electronic
                    // file throws and is rethrown as a COMException.
                    if (electronicFile.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        this.currentPDFPath = electronicFile;
                        this.Process(context, tokenManager, this.statusMessages);
                    }
                    else
                    {
                        this.currentPDFPath = null;
                        // Non-PDF documents still get tokens from the configured fields, so later
                        // steps find them.
                        this.options.PDFFields.IsMatched = false;
                        this.CreateAllTokens(this.options.PDFFields, tokenManager);
                    }
                }
                else if (context.Page != null)
                {
                    tokenManager = context.Page.GetTokenManager();
                    this.statusMessages = context.Page.GetStatusMessages();
                    if (tokenManager != null)
                    {
                        try
                        {
                            string documentEdoc = null;
                            if (tokenManager.IsToken("Document Edoc"))
                            {
                                documentEdoc = tokenManager.GetToken("Document Edoc").TokenValue;
                            }
                            // Cached tokens are replayed only when the page's document file
                            // matches, ignoring case, the PDF read in the last document pass.
                            // Otherwise the PDF is treated as unmatched.
                            if ((string.IsNullOrEmpty(documentEdoc) || string.IsNullOrEmpty(this.currentPDFPath)) || (string.Compare(documentEdoc, this.currentPDFPath, true) != 0))
                            {
                                this.currentPDFPath = null;
                            }
                            else
                            {
                                foreach (IBPToken token in this.cachedTokens)
                                {
                                    tokenManager.AddToken(token);
                                }
                            }
                        }
                        catch
                        {
                            // Any failure while comparing is treated as a mismatch.
                            this.currentPDFPath = null;
                        }
                        if (this.currentPDFPath == null)
                        {
                            // Forces unmatched tokens rather than values left over from an earlier
                            // document.
                            this.options.PDFFields.IsMatched = false;
                            this.CreateAllTokens(this.options.PDFFields, tokenManager);
                        }
                    }
                }
                // With no configured fields there is nothing to match; the warning repeats on
                // every item.
                if ((this.options.PDFFields.Count == 0) && (this.statusMessages != null))
                {
                    base.PrintMessage(Resources.NoMasterPDF, this.statusMessages, BPStatusMessageType.bpsmWarning);
                }
            }
            catch (Exception exception)
            {
                throw new COMException(exception.Message, unchecked((int) 0x80040001L));
            }
            return true;
        }

        private void PrintErrorMessage(IBPStatusMessages messages, string fieldName, string value, PDFFieldResult errorType, bool isWarning)
        {
            this.PrintErrorMessage(messages, null, fieldName, value, errorType, isWarning);
        }

        private void PrintErrorMessage(IBPStatusMessages messages, string groupName, string fieldName, string value, PDFFieldResult errorType, bool isWarning)
        {
            base.PrintMessage(this.MakeErrorMessage(groupName, fieldName, value, errorType), messages, isWarning ? BPStatusMessageType.bpsmWarning : BPStatusMessageType.bpsmError);
        }

        /// <summary>
        /// Unknown error types give an empty message.
        /// </summary>
        private string MakeErrorMessage(string groupName, string fieldName, string value, PDFFieldResult errorType)
        {
            switch (errorType)
            {
                case PDFFieldResult.InvalidRegEx:
                    return string.Format(Resources.PDFFieldActivity_InvalidRegExFormat, groupName, value);

                case PDFFieldResult.InvalidIndex:
                    return string.Format(Resources.PDFFieldActivity_InvalidIndexFormat, groupName, fieldName, value);

                case PDFFieldResult.DuplicateIndex:
                    return string.Format(Resources.PDFFieldActivity_DuplicateIndexFormat, groupName, fieldName, value);

                case PDFFieldResult.NoIndex:
                    return string.Format(Resources.PDFFieldActivity_NoIndexFormat, groupName);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the configured fields and groups from the current PDF and publishes them as
        /// tokens. It can then rewrite the file in place.
        /// </summary>
        private void Process(IBPContext context, IBPTokenManager tokenManager, IBPStatusMessages statusMessages)
        {
            if ((tokenManager != null) && !string.IsNullOrEmpty(this.currentPDFPath))
            {
                PDFFieldProxyCollection fields = new PDFFieldProxyCollection();
                foreach (PDFFieldProxy proxy in this.options.PDFFields)
                {
                    if (proxy.Selected)
                    {
                        // Clones, so per-document values never change the configured fields.
                        fields.Add(proxy.Clone());
                    }
                }
                this.ResolveAllTokens(context, fields);
                List<PDFFieldType> fieldsToLoad = new List<PDFFieldType> {
                    PDFFieldType.Unknown,
                    PDFFieldType.PushButton
                };
                using (PDFFieldCollection pdfFields = new PDFFieldCollection(this.currentPDFPath, fieldsToLoad, this.options.PasswordBytes))
                {
                    // Groups are read only when the PDF matches the configured form. Otherwise
                    // tokens come from the unmatched clones.
                    if (fields.MatchToPDFFields(pdfFields))
                    {
                        if (this.options.PDFGroups != null)
                        {
                            foreach (PDFFieldGroup group in this.options.PDFGroups)
                            {
                                group.Results = new List<PDFFieldProxy>();
                                List<KeyValuePair<int, PDFField>> groupFields;
                                if (this.ExtractGroupFields(group, pdfFields, out groupFields, statusMessages))
                                {
                                    int valueIndex = 0;
                                    foreach (KeyValuePair<int, PDFField> pair in groupFields)
                                    {
                                        PDFField field = pair.Value;
                                        PDFFieldProxy groupProxy = PDFFieldProxyFactory.CreatePDFFieldProxy(field.Name, field.Caption, field.Type, field.Page, field.TabOrder);
                                        // With zero values every result gets an empty value, and
                                        // with one value every result gets it. With more, values
                                        // pair with results by position and extra fields are
                                        // dropped: 2 values and 3 matched fields yield 2 results.
                                        if (group.Values.Count <= 1)
                                        {
                                            if (group.Values.Count == 0)
                                            {
                                                PDFUtility.SetFieldValue(groupProxy, string.Empty);
                                            }
                                            else
                                            {
                                                PDFUtility.SetFieldValue(groupProxy, group.Values[0]);
                                            }
                                        }
                                        else
                                        {
                                            if (valueIndex >= group.Values.Count)
                                            {
                                                break;
                                            }
                                            PDFUtility.SetFieldValue(groupProxy, group.Values[valueIndex]);
                                        }
                                        groupProxy.ReadFieldData(field.FieldData);
                                        group.Results.Add(groupProxy);
                                        valueIndex++;
                                    }
                                }
                            }
                        }
                        fields.ReadDataFromPDFFields(pdfFields);
                    }
                }
                // Tokens are created whether or not the PDF matched; the match token reports
                // which.
                this.CreateAllTokens(fields, tokenManager);
                if (this.postProcessType != PDFPostProcessType.DoNothing)
                {
                    // The output is built in memory and written over the source only after the
                    // stamper and reader are closed. The file is therefore never overwritten while
                    // it is still open for reading.
                    using (MemoryStream stream = new MemoryStream())
                    {
                        PdfReader reader = new PdfReader(this.currentPDFPath);
                        PdfStamper stamper = new PdfStamper(reader, stream, reader.PdfVersion);
                        if (this.postProcessType == PDFPostProcessType.Flatten)
                        {
                            stamper.FormFlattening = true;
                        }
                        else
                        {
                            foreach (KeyValuePair<string, AcroFields.Item> entry in reader.AcroFields.Fields)
                            {
                                // Sets bit 1 of each field's Ff flags, the PDF read-only flag,
                                // keeping its other flags.
                                stamper.AcroFields.SetFieldProperty(entry.Key, "setfflags", 1, null);
                            }
                        }
                        stamper.Close();
                        reader.Close();
                        System.IO.File.WriteAllBytes(this.currentPDFPath, stream.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Reads the document token manager, so this runs only in a document pass.
        /// </summary>
        private void ResolveAllTokens(IBPContext context, PDFFieldProxyCollection fields)
        {
            fields.ResolveTokens(context, this);
            IBPTokenManager tokenManager = context.Document.GetTokenManager();
            BPTokenResolver resolver = new BPTokenResolver(tokenManager);
            foreach (PDFFieldGroup group in this.options.PDFGroups)
            {
                // Each resolved element becomes one group value, paired with results by position
                // in Process.
                group.Values = new List<string>(resolver.ResolveTokensToArray(group.Value));
            }
        }

        internal string ResolveToken(IBPContext context, string input)
        {
            return base.ResolveTokens(context, input);
        }

        public override void SaveProperties(IBPXMLMarkup pXMLMarkup)
        {
        }

        /// <summary>
        /// Values are cast from the stored integer, so the member order must not change.
        /// </summary>
        private enum PDFPostProcessType
        {
            DoNothing,
            MakeReadOnly,
            Flatten
        }
    }
}
