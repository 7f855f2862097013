// Stand-in for iTextSharp 5 (a PDF library), the calls BillToEmail makes: an Image made from a
// System.Drawing image, a Document of one page size, and a PdfWriter on a stream. Closing the
// document writes a real PDF with PDFsharp: one page, the images stacked from the top-left corner
// inside iText's default 36-point margins, one pixel to a point; the stream is closed, as iText does.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace iTextSharp.text
{
    public class BaseColor
    {
        public static readonly BaseColor WHITE = new BaseColor(Color.White);
        internal readonly Color Color;
        private BaseColor(Color color) { Color = color; }
    }

    public class Rectangle
    {
        public Rectangle(float width, float height) { Width = width; Height = height; }
        public float Width { get; }
        public float Height { get; }
    }

    public class Image
    {
        internal readonly byte[] Png;
        private Image(byte[] png, float width, float height) { Png = png; Width = width; Height = height; }
        public float Width { get; }
        public float Height { get; }

        /// <summary>The image with its transparent parts filled with the given colour.</summary>
        public static Image GetInstance(System.Drawing.Image image, BaseColor color)
        {
            using (var flat = new Bitmap(image.Width, image.Height))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(flat))
                {
                    g.Clear(color?.Color ?? Color.White);
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                flat.Save(ms, ImageFormat.Png);
                return new Image(ms.ToArray(), image.Width, image.Height);
            }
        }
    }

    public class Document : System.IDisposable
    {
        private const float Margin = 36;
        private readonly Rectangle pageSize;
        private readonly List<Image> images = new List<Image>();
        private bool open;
        internal Stream Output;

        public Document(Rectangle pageSize) { this.pageSize = pageSize; }

        public void Open() { open = true; }

        public bool Add(Image image)
        {
            if (!open) throw new System.InvalidOperationException("The document is not open.");
            images.Add(image);
            return true;
        }

        public void Close()
        {
            if (!open) return;
            open = false;
            if (Output == null) return;
            using (var pdf = new PdfDocument())
            {
                PdfPage page = pdf.AddPage();
                page.Width = XUnit.FromPoint(pageSize.Width);
                page.Height = XUnit.FromPoint(pageSize.Height);
                using (XGraphics gfx = XGraphics.FromPdfPage(page))
                {
                    double y = Margin;
                    foreach (Image image in images)
                        using (var ms = new MemoryStream(image.Png))
                        using (XImage x = XImage.FromStream(ms))
                        {
                            gfx.DrawImage(x, Margin, y, image.Width, image.Height);
                            y += image.Height;
                        }
                }
                pdf.Save(Output, true);
            }
            Output = null;
        }

        public void Dispose() { Close(); }
    }
}

namespace iTextSharp.text.pdf
{
    public class PdfWriter : System.IDisposable
    {
        private readonly Document document;
        private PdfWriter(Document document) { this.document = document; }

        public static PdfWriter GetInstance(Document document, Stream os)
        {
            document.Output = os;
            return new PdfWriter(document);
        }

        /// <summary>Closes the stream if the document was never closed.</summary>
        public void Dispose()
        {
            document.Output?.Dispose();
            document.Output = null;
        }
    }
}
