/*
 * Button that paints CImage over the normal face after base painting, centred in the client area
 * inset by 4 pixels; unless IMGLOCK is set, the image is scaled uniformly to fit.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZENMETOR.Util
{
    /// <summary>A POS screen button that draws an image (CImage) centred on its face, scaled to fit unless IMGLOCK keeps its own size.</summary>
    public class POSButton : Button
    {
        Image cImage;
        bool imgLock;

        public Image CImage
        {
            get { return cImage; }
            // Invalidate makes a new image show at once.
            set { cImage = value; Invalidate(); }
        }

        public bool IMGLOCK
        {
            get { return imgLock; }
            // Repaints so the size rule change shows at once.
            set { imgLock = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (cImage == null)
                return;
            Rectangle area = ClientRectangle;
            area.Inflate(-4, -4);
            Size size = cImage.Size;
            // Example: an 80x40 area and a 160x40 image give scale min(0.5, 1) = 0.5, drawn 80x20
            // and offset 10 pixels down; an empty image skips the division.
            if (!imgLock && size.Width > 0 && size.Height > 0)
            {
                float scale = System.Math.Min((float)area.Width / size.Width, (float)area.Height / size.Height);
                size = new Size((int)(size.Width * scale), (int)(size.Height * scale));
            }
            e.Graphics.DrawImage(cImage, area.X + (area.Width - size.Width) / 2, area.Y + (area.Height - size.Height) / 2, size.Width, size.Height);
        }
    }
}
