/*
 * Prints one image. It clones the image's bitmap, wires a page handler that draws the clone at
 * origin (0,0) of the page graphics, and hands the print document to the base class's
 * ConfigureAndPrint. ReleaseResources disposes both the document and the clone.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Printers;

internal sealed class ImagePrintJob : PrintJobBase
{
    private readonly IImage sourceImage;
    private Bitmap bitmap;
    private PrintDocumentWrapper printDocument;

    public ImagePrintJob(
        IImage image,
        ILogger logger,
        IPrinter printer,
        PrintJobSettings settings)
        : base(logger, printer, settings, false)
    {
        sourceImage = image;
    }

    protected override void ConfigureAndPrint()
    {
        // The job draws its own clone so that it can dispose that bitmap in ReleaseResources
        // without touching the source image.
        bitmap = (Bitmap)sourceImage.Bitmap.Clone();
        printDocument = new PrintService();
        printDocument.PrintDocument.PrintPage += OnPrintPage;
        ConfigureAndPrint(printDocument);
    }

    protected override void ReleaseResources()
    {
        printDocument?.Dispose();
        bitmap?.Dispose();
    }

    private void OnPrintPage(object sender, PrintPageEventArgs e)
    {
        try
        {
            var origin = new PointF(0f, 0f);
            e.Graphics.DrawImage(bitmap, origin);
        }
        catch (Exception)
        {
            throw;
        }
    }
}
