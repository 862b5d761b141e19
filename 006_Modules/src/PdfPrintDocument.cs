using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using Rectangle = System.Drawing.Rectangle;

/// <summary>
/// A PDF document to print: handed to the configured executable (Executable), or its pages rendered
/// (PDFium through Docnet.Core) and drawn on the printer's pages (Dedicated, Internal).
/// </summary>
internal sealed class PdfPrintDocument : PrintDocumentWrapper
{
    private readonly byte[] content;
    private readonly PrintingConfig printingConfig;
    private readonly IEnvironment environment;
    private readonly string executablePath;
    private readonly string argumentsTemplate;
    private readonly string hostName;
    private IDocReader docReader;
    private int nextPage;
    private int lastPage;

    public PdfPrintDocument(Stream content, PrintingConfig printingConfig, IEnvironment environment, string executablePath, string argumentsTemplate, string hostName)
        : this(content, printingConfig, environment, hostName)
    {
        this.executablePath = executablePath;
        this.argumentsTemplate = argumentsTemplate;
    }

    public PdfPrintDocument(Stream content, PrintingConfig printingConfig, IEnvironment environment, string hostName)
        : this(content, printingConfig, hostName)
    {
        this.environment = environment;
    }

    public PdfPrintDocument(Stream content, PrintingConfig printingConfig, string hostName)
    {
        using (var memory = new MemoryStream())
        {
            content.Position = 0;
            content.CopyTo(memory);
            this.content = memory.ToArray();
        }

        this.printingConfig = printingConfig;
        this.hostName = hostName;
        PrintDocument.BeginPrint += OnBeginPrint;
        PrintDocument.PrintPage += OnPrintPage;
    }

    public override void Print()
    {
        if (string.IsNullOrEmpty(executablePath))
        {
            base.Print();
            return;
        }

        // Executable: the PDF goes to a temporary file; {0} in the template is that file, {1} the printer, {2} the host.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        File.WriteAllBytes(file, content);
        try
        {
            string path = environment?.Expand(executablePath) ?? executablePath;
            string arguments = string.Format(argumentsTemplate ?? "\"{0}\"", file, PrinterName, hostName);
            using (var process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{path} exited with {process.ExitCode}");
                }
            }
        }
        finally
        {
            File.Delete(file);
        }
    }

    private void OnBeginPrint(object sender, PrintEventArgs e)
    {
        docReader?.Dispose();
        var bounds = PrintDocument.DefaultPageSettings.Bounds;
        docReader = DocLib.Instance.GetDocReader(content, new PageDimensions(bounds.Width * 3, bounds.Height * 3));
        int count = docReader.GetPageCount();
        bool some = PrinterSettings.PrintRange == PrintRange.SomePages;
        nextPage = some ? Math.Max(FromPage, 1) - 1 : 0;
        lastPage = some ? Math.Min(ToPage, count) - 1 : count - 1;
    }

    private void OnPrintPage(object sender, PrintPageEventArgs e)
    {
        if (nextPage > lastPage)
        {
            e.HasMorePages = false;
            return;
        }

        using (var page = docReader.GetPageReader(nextPage))
        {
            int width = page.GetPageWidth();
            int height = page.GetPageHeight();
            byte[] bgra = page.GetImage();
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
                bitmap.UnlockBits(data);
                e.Graphics.FillRectangle(Brushes.White, e.MarginBounds);
                e.Graphics.DrawImage(bitmap, e.MarginBounds);
            }
        }

        nextPage++;
        e.HasMorePages = nextPage <= lastPage;
    }

    public override void Dispose()
    {
        docReader?.Dispose();
        base.Dispose();
    }
}
