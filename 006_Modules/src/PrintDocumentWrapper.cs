using System;
using System.Drawing.Printing;
using System.Windows.Forms;

/// <summary>A print job's document: the System.Drawing PrintDocument with the settings PrintJobBase sets, printed by <see cref="Print"/>.</summary>
internal abstract class PrintDocumentWrapper : IDisposable
{
    private readonly PrintDocument printDocument = new PrintDocument();

    public PrintDocument PrintDocument => printDocument;

    public PrinterSettings PrinterSettings => printDocument.PrinterSettings;

    public PageSettings DefaultPageSettings => printDocument.DefaultPageSettings;

    public bool OriginAtMargins
    {
        get => printDocument.OriginAtMargins;
        set => printDocument.OriginAtMargins = value;
    }

    public string DocumentName
    {
        get => printDocument.DocumentName;
        set => printDocument.DocumentName = value;
    }

    public int FromPage
    {
        get => printDocument.PrinterSettings.FromPage;
        set => printDocument.PrinterSettings.FromPage = value;
    }

    public int ToPage
    {
        get => printDocument.PrinterSettings.ToPage;
        set => printDocument.PrinterSettings.ToPage = value;
    }

    public PrintRange PrintRange
    {
        get => printDocument.PrinterSettings.PrintRange;
        set => printDocument.PrinterSettings.PrintRange = value;
    }

    /// <summary>The printer's name; empty keeps the default printer.</summary>
    public string PrinterName
    {
        get => printDocument.PrinterSettings.PrinterName;
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                printDocument.PrinterSettings.PrinterName = value;
            }
        }
    }

    /// <summary>Lets the user pick the printer and pages; false when the dialog was cancelled.</summary>
    public virtual bool ShowPrintDialog(IntPtr owner)
    {
        using (var dialog = new PrintDialog { Document = printDocument, AllowSomePages = true, UseEXDialog = true })
        {
            return dialog.ShowDialog(owner == IntPtr.Zero ? null : new Win32Window(owner)) == DialogResult.OK;
        }
    }

    public virtual void Print()
    {
        printDocument.Print();
    }

    public virtual void Dispose()
    {
        printDocument.Dispose();
    }

    private sealed class Win32Window : IWin32Window
    {
        public Win32Window(IntPtr handle) => Handle = handle;

        public IntPtr Handle { get; }
    }
}

/// <summary>A document whose pages the job draws itself (PrintPage).</summary>
internal sealed class PrintService : PrintDocumentWrapper
{
}
