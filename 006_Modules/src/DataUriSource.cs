/*
 * Turns either a bitmap image or an SVG document into a data URI string. Both types convert
 * implicitly to this wrapper, and ToDataUri base64-encodes the chosen source after a fixed prefix.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Svg;

internal sealed class DataUriSource
{
    private readonly Image image;

    private readonly SvgDocument svgDocument;

    private DataUriSource(Image image)
    {
        this.image = image;
    }

    private DataUriSource(SvgDocument svgDocument)
    {
        this.svgDocument = svgDocument;
    }

    public static implicit operator DataUriSource(Image image)
    {
        return new DataUriSource(image);
    }

    public static implicit operator DataUriSource(SvgDocument svgDocument)
    {
        return new DataUriSource(svgDocument);
    }

    public string ToDataUri()
    {
        if (image != null)
        {
            // The using block disposes the wrapped image, so for an image source ToDataUri works
            // only once.
            using (image)
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Bitmaps are always saved as PNG, whatever format they were loaded from.
                image.Save(memoryStream, ImageFormat.Png);
                return StringResolver.GetString(-1889621346) + Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        if ((object)svgDocument != null)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                svgDocument.Write(memoryStream, true);
                return StringResolver.GetString(-1889621132) + Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        // Null is returned when the wrapper was made from a null image or document.
        return null;
    }
}
