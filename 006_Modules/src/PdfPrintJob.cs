using System;
using System.IO;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Printers;
using GarmeVan.Modules.Contracts.Environment;

internal sealed class PdfPrintJob : PrintJobBase
{
    private readonly string _filePath;
    private MemoryStream _contentStream;
    private PrintDocumentWrapper _pdfPrinter;

    private readonly IEnvironment environment_;
    private readonly PrintingConfig printingConfig_;
    private readonly string hostName_;

    private PdfPrintJob(ILogger logger, IPrinter printer, PrintJobSettings settings, IEnvironment environment, PrintingConfig printingConfig, string hostName)
        : base(logger, printer, settings, false)
    {
        environment_ = environment;
        printingConfig_ = printingConfig;
        hostName_ = hostName;
    }

    public PdfPrintJob(byte[] content, ILogger logger, IPrinter printer, PrintJobSettings settings, IEnvironment environment, PrintingConfig printingConfig, string hostName)
        : this(logger, printer, settings, environment, printingConfig, hostName)
    {
        environment_ = environment;
        _contentStream = new MemoryStream(content);
    }

    public PdfPrintJob(string filePath, ILogger logger, IPrinter printer, PrintJobSettings settings, IEnvironment environment, PrintingConfig printingConfig, string hostName)
        : this(logger, printer, settings, environment, printingConfig, hostName)
    {
        _filePath = filePath;
    }

    protected override void ConfigureAndPrint()
    {
        if (!string.IsNullOrEmpty(_filePath))
        {
            // Copy file content to our internal memory stream
            using (var source = File.OpenRead(_filePath))
            {
                _contentStream = new MemoryStream();
                source.CopyTo(_contentStream);
                _contentStream.Position = 0;
            }
        }

        switch (printingConfig_.Pdf.Type)
        {
            case PdfPrintingType.Executable: 
                _pdfPrinter = new PdfPrintDocument(_contentStream, printingConfig_, environment_, printingConfig_.Pdf.ExecutablePath, printingConfig_.Pdf.ExecutableArgumentsTemplate, hostName_);
                break;
            case PdfPrintingType.Dedicated:
                _pdfPrinter = new PdfPrintDocument(_contentStream, printingConfig_, environment_, hostName_);
                break;
            case PdfPrintingType.Internal:
                _pdfPrinter = new PdfPrintDocument(_contentStream, printingConfig_, hostName_);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        ConfigureAndPrint(_pdfPrinter);
    }

    protected override void OnDispose()
    {
        _pdfPrinter?.Dispose();
        _contentStream?.Dispose();
    }
}
