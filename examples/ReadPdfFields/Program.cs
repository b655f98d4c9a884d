// The host's part of running the Read-PDF-fields process, and no more: loads the configuration,
// runs the process over a document whose electronic file is the PDF given, then over each of its
// pages (each holding the Document Edoc token), printing each item's tokens and status messages.
using System;
using System.Collections.Generic;
using System.IO;
using BPINTERFACES81Lib;
using BPObjects81;
using Obnevio.QuickFields.Processes.PDF;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: ReadPdfFields <configuration.xml> <file.pdf> [pages]");
            return 2;
        }
        ReadPDFProcess process = new ReadPDFProcess();
        using (StreamReader configuration = File.OpenText(args[0]))
        {
            process.LoadProperties(new BPXMLMarkup(configuration));
        }
        string pdf = Path.GetFullPath(args[1]);
        BPDocumentEx document = new BPDocumentEx { ElectronicFile = pdf };
        process.Execute(new BPContext(document, null));
        Print("document " + pdf, document.GetTokenManager(), document.GetStatusMessages());
        int pages = args.Length > 2 ? int.Parse(args[2]) : 1;
        for (int n = 1; n <= pages; n++)
        {
            BPPageEx page = new BPPageEx();
            page.GetTokenManager().AddToken(new BPToken("Document Edoc", new object[] { pdf }, BPTokenDataType.bptdtString));
            process.Execute(new BPContext(null, page));
            Print("page " + n, page.GetTokenManager(), page.GetStatusMessages());
        }
        return 0;
    }

    private static void Print(string item, IBPTokenManager tokens, IBPStatusMessages messages)
    {
        Console.WriteLine(item);
        foreach (IBPToken token in ((BPTokenManager)tokens).Tokens)
        {
            Console.WriteLine("  token {0} = {1}", token.Name, token.TokenValue);
        }
        foreach (KeyValuePair<BPStatusMessageType, string> message in ((BPStatusMessages)messages).Messages)
        {
            Console.WriteLine("  {0}: {1}", message.Key, message.Value);
        }
    }
}
