/*
 * Print runs the subclass's ConfigureAndPrint on a thread-pool task. The protected overload sets
 * the document name, page range, margins and printer on a document wrapper. It then prints without
 * a dialog on a known printer, or shows a print dialog. Printing runs on another pool task unless
 * the job was built to print synchronously. Each outcome calls the success or failure hook and
 * then OnPrintCompleted, which releases resources before disposing.
 */
using SDP = GarmeVan.Modules.Contracts.Printers;
using SUD = GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.Logger;
using System;
using System.Threading.Tasks;

internal abstract class PrintJobBase
{
	protected readonly SDP.IPrinter printer;

	protected readonly ILogger logger;

	protected readonly SDP.PrintJobSettings printSettings;

	private readonly bool printSynchronously;

	protected abstract void ConfigureAndPrint();

	protected virtual void OnPrintCompleted()
	{
		ReleaseResources();
		OnDispose();
	}

	protected virtual void ReleaseResources()
	{
	}

	protected virtual void OnDispose()
	{
	}

	public PrintJobBase(ILogger logger, SDP.IPrinter printer, SDP.PrintJobSettings printSettings, bool printSynchronously = false)
	{
		this.logger = logger;
		this.printer = printer;
		this.printSettings = printSettings;
		this.printSynchronously = printSynchronously;
	}

	public Task Print()
	{
		return Task.Run(() => ConfigureAndPrint());
	}

	protected virtual void OnPrintFailed()
	{
	}

	protected virtual void OnPrintSucceeded()
	{
	}

	protected void ConfigureAndPrint(PrintDocumentWrapper printDocument)
	{
		try
		{
			printDocument.OriginAtMargins = true;
			bool noPrinter = printer == null;
			if (printSettings != null)
			{
				printDocument.DocumentName = printSettings.Name;
				// The default range is page 1 with no upper bound. Ranges uses only the first
				// range: a To of zero or less means open-ended, and a start past the end is pulled
				// down, so 5..3 becomes 3..3.
				int fromPage = 1;
				int toPage = int.MaxValue;
				if (printSettings.RangeType == SUD.PrintRangeType.Ranges)
				{
					fromPage = printSettings.PageRanges[0].From;
					toPage = printSettings.PageRanges[0].To;
					if (toPage <= 0)
					{
						toPage = int.MaxValue;
					}
					if (fromPage > toPage)
					{
						fromPage = toPage;
					}
				}
				// Without a printer, the first range's To replaces the end and an open end becomes
				// 0. All with no ranges gives 1..MaxValue, then 1..0, and the check below makes it
				// 0..0, the same result as having no settings.
				if (noPrinter)
				{
					if (printSettings.PageRanges.Length != 0)
					{
						toPage = printSettings.PageRanges[0].To;
					}
					if (toPage == int.MaxValue)
					{
						toPage = 0;
					}
				}
				if (fromPage > toPage)
				{
					fromPage = toPage;
				}
				printDocument.FromPage = fromPage;
				printDocument.ToPage = toPage;
				switch (printSettings.RangeType)
				{
				case SUD.PrintRangeType.CurrentPage:
					printDocument.PrintRange = System.Drawing.Printing.PrintRange.CurrentPage;
					break;
				case SUD.PrintRangeType.Ranges:
					printDocument.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.SomePages;
					break;
				case SUD.PrintRangeType.All:
					printDocument.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.AllPages;
					break;
				case SUD.PrintRangeType.Selection:
					printDocument.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.Selection;
					break;
				}
				printDocument.DefaultPageSettings.Margins = (System.Drawing.Printing.Margins)printSettings.Margins;
			}
			else
			{
				printDocument.DocumentName = "Webpage";
				if (noPrinter)
				{
					printDocument.FromPage = 0;
					printDocument.ToPage = 0;
				}
				else
				{
					printDocument.FromPage = 1;
					printDocument.ToPage = int.MaxValue;
				}
			}
			printDocument.PrinterName = (printer?.Name ?? printSettings?.PrinterName) ?? string.Empty;
			// With a printer and an underlying document, StandardPrintController prints without a
			// progress dialog. Otherwise a dialog owned by the settings' window handle, or 0, is
			// shown; a false result ends the job through the success and completion hooks without
			// printing.
			if (!noPrinter && printDocument.PrintDocument != null)
			{
				printDocument.PrintDocument.PrintController = new System.Drawing.Printing.StandardPrintController();
			}
			else if (!printDocument.ShowPrintDialog(new IntPtr(printSettings?.OwnerWindowHandle ?? 0L)))
			{
				OnPrintSucceeded();
				OnPrintCompleted();
				return;
			}
		}
		catch
		{
			// Setup errors, such as Ranges with an empty range list, report failure and completion
			// before rethrowing.
			OnPrintFailed();
			OnPrintCompleted();
			throw;
		}
		if (string.IsNullOrEmpty(printDocument.DocumentName))
		{
			printDocument.DocumentName = "Webpage";
		}
		// In asynchronous mode this returns before printing ends, so the hooks run later on a pool
		// thread.
		if (!printSynchronously)
		{
			Task.Run((Action)delegate
			{
				nonWebdriverPrint(printDocument);
			});
			return;
		}
		nonWebdriverPrint(printDocument);
	}

	private void nonWebdriverPrint(PrintDocumentWrapper printDocument)
	{
		try
		{
			printDocument.Print();
			OnPrintSucceeded();
		}
		catch (Exception ex)
		{
			// Print errors are logged and reported, not rethrown.
			logger.Error("Error printing " + printDocument.DocumentName + ": " + ex.Message);
			OnPrintFailed();
		}
		finally
		{
			OnPrintCompleted();
		}
	}
}
