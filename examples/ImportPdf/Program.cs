// The host's part of a PDF import, and no more: a host document, an importer with the options given
// as Name=value arguments, a progress callback that prints, then what each host page holds.
using System;
using System.Reflection;
using BPINTERFACES81Lib;
using BPObjects81;
using BPPDFImporter83;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: ImportPdf <file.pdf> [ImageDPI=150] [ConvertToMonochrome=true] [MaxPages=2] ...");
            return 2;
        }
        BPDocumentEx document = new BPDocumentEx();
        PDFImporter importer = new PDFImporter();
        for (int i = 1; i < args.Length; i++)
        {
            string[] option = args[i].Split(new[] { '=' }, 2);
            PropertyInfo property = typeof(PDFImporter).GetProperty(option[0]);
            property.SetValue(importer, Convert.ChangeType(option[1], property.PropertyType));
        }
        PdfPageImportDelegate progress = (context, page, step) => Console.WriteLine("progress: page {0}, step {1}", page, step);
        importer.SetPdfPageImportDelegate(progress, IntPtr.Zero);
        importer.OpenFile(args[0]);
        bool imported = importer.ImportPDF(document);
        Console.WriteLine("ImportPDF: {0}", imported);
        if (!imported)
        {
            Console.WriteLine("Error: {0}", importer.Error);
        }
        for (int n = 1; n <= document.GetPageCount(); n++)
        {
            IBPPageEx page = document.GetPage(n);
            Console.WriteLine("page {0}: image {1}, text {2}, locations {3}, annotations {4}", n,
                page.Image == null ? null : page.Image.Filename, page.Text == null ? null : page.Text.Filename,
                page.Locations == null ? null : page.Locations.Filename, page.Annotations == null ? null : page.Annotations.Filename);
        }
        return imported ? 0 : 1;
    }
}
