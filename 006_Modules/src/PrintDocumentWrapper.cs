using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;

/// <summary>
/// What PrintJobBase configures and prints: the printer settings of one job and, where the job draws its pages
/// itself, the <see cref="System.Drawing.Printing.PrintDocument" /> that does it.
/// </summary>
internal abstract class PrintDocumentWrapper : IDisposable
{
    private string documentName;
    private bool originAtMargins;

    protected PrintDocumentWrapper(PrintDocument printDocument)
    {
        PrintDocument = printDocument;
        PrinterSettings = printDocument?.PrinterSettings ?? new PrinterSettings();
        DefaultPageSettings = printDocument?.DefaultPageSettings ?? new PageSettings(PrinterSettings);
    }

    public PrintDocument PrintDocument { get; }

    public PrinterSettings PrinterSettings { get; }

    public PageSettings DefaultPageSettings { get; }

    public bool OriginAtMargins
    {
        get => PrintDocument?.OriginAtMargins ?? originAtMargins;
        set
        {
            originAtMargins = value;
            if (PrintDocument != null)
                PrintDocument.OriginAtMargins = value;
        }
    }

    public string DocumentName
    {
        get => PrintDocument?.DocumentName ?? documentName;
        set
        {
            documentName = value;
            if (PrintDocument != null)
                PrintDocument.DocumentName = value;
        }
    }

    public int FromPage
    {
        get => PrinterSettings.FromPage;
        set => PrinterSettings.FromPage = value;
    }

    public int ToPage
    {
        get => PrinterSettings.ToPage;
        set => PrinterSettings.ToPage = value;
    }

    public PrintRange PrintRange
    {
        get => PrinterSettings.PrintRange;
        set => PrinterSettings.PrintRange = value;
    }

    /// <summary>The printer; empty keeps the default printer.</summary>
    public string PrinterName
    {
        get => PrinterSettings.PrinterName;
        set
        {
            if (!string.IsNullOrEmpty(value))
                PrinterSettings.PrinterName = value;
        }
    }

    /// <summary>Lets the user pick printer and pages; false when the dialog was cancelled.</summary>
    public bool ShowPrintDialog(IntPtr ownerWindowHandle)
    {
        using (var dialog = new PrintDialog { PrinterSettings = PrinterSettings, Document = PrintDocument, AllowSomePages = true, UseEXDialog = true })
            return dialog.ShowDialog(ownerWindowHandle == IntPtr.Zero ? null : new OwnerWindow(ownerWindowHandle)) == DialogResult.OK;
    }

    public abstract void Print();

    public virtual void Dispose()
    {
        PrintDocument?.Dispose();
    }

    private sealed class OwnerWindow : IWin32Window
    {
        public OwnerWindow(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; }
    }
}

/// <summary>A job whose pages are drawn by its PrintDocument's PrintPage handler (images).</summary>
internal sealed class PrintService : PrintDocumentWrapper
{
    public PrintService() : base(new PrintDocument())
    {
    }

    public override void Print()
    {
        PrintDocument.Print();
    }
}

/// <summary>
/// A PDF job: the content goes to a temporary file that a PDF printing program prints. <see cref="PdfPrintingType.Executable" />
/// runs the configured program with its argument template ({0}: the file, {1}: the printer); the other kinds hand
/// the file to the PDF handler Windows has registered (its "printto" verb).
/// </summary>
internal sealed class PdfPrintJob : PrintDocumentWrapper
{
    private readonly string filePath;
    private readonly IEnvironment environment;
    private readonly string executablePath;
    private readonly string argumentsTemplate;

    public PdfPrintJob(Stream content, PrintingConfig config, IEnvironment environment, string executablePath, string argumentsTemplate, string hostName)
        : this(content, config, environment, hostName)
    {
        this.executablePath = executablePath;
        this.argumentsTemplate = argumentsTemplate;
    }

    public PdfPrintJob(Stream content, PrintingConfig config, IEnvironment environment, string hostName)
        : this(content, config, hostName)
    {
        this.environment = environment;
    }

    public PdfPrintJob(Stream content, PrintingConfig config, string hostName)
        : base(null)
    {
        filePath = Path.Combine(Path.GetTempPath(), "GarmeVan.Print." + Guid.NewGuid().ToString("N") + ".pdf");
        using (var file = File.Create(filePath))
            content.CopyTo(file);
        DocumentName = hostName;
    }

    public override void Print()
    {
        ProcessStartInfo start = string.IsNullOrEmpty(executablePath)
            ? new ProcessStartInfo(filePath) { Verb = "printto", Arguments = "\"" + PrinterName + "\"", UseShellExecute = true }
            : new ProcessStartInfo(Expand(executablePath), string.Format(Expand(argumentsTemplate ?? "\"{0}\""), filePath, PrinterName)) { UseShellExecute = false };
        start.CreateNoWindow = true;
        using (Process process = Process.Start(start))
            process?.WaitForExit();
    }

    public override void Dispose()
    {
        base.Dispose();
        File.Delete(filePath);
    }

    private string Expand(string text) => environment?.Expand(text) ?? text;
}
