/*
 * Paints a frame around a transparent picture box from eight images held in an ArrayList, with no
 * center piece. The corners are drawn at their own size and the four edges are stretched to span
 * the space between them, so the frame follows the control's current Width and Height. The control
 * owns these images: replacing the list or disposing the control disposes every image in the old
 * list. Each resize forces a full repaint, so the stretched edges are recomputed from the new
 * size.
 */
#region

using System.Collections;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace WCLPro
{
    public class TransparentSkin : TransparentPictureBox
    {
        #region Variables, Properties

        /// <summary>
        /// Expected order: top-left, left, bottom-left, bottom, bottom-right, right, top-right, top
        /// (counterclockwise from top-left). Entries beyond index 7 are never drawn but are still
        /// disposed.
        /// </summary>
        private ArrayList m_imList;

        public ArrayList ImList
        {
            get { return m_imList; }
            set
            {
                // The old list's images are disposed and the old list is emptied before the new
                // list is stored, so a caller must not keep using images from a list it has
                // replaced.
                UnloadImages();
                m_imList = value;
            }
        }

        #endregion

        #region Constructors, Destructor, Dispose

        public TransparentSkin()
        {
            TransparentBk = true;
        }

        public void UnloadImages()
        {
            if (ImList == null)
                return;

            // Every element must be an Image, because a non-Image entry makes the cast throw and a
            // null entry makes Dispose throw.
            for (var i = 0; i < ImList.Count; i++)
            {
                var im = (Image) ImList[i];
                im.Dispose();
            }

            m_imList.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            // Images are released only on an explicit Dispose, not from a finalizer.
            if (disposing)
                UnloadImages();
            base.Dispose(disposing);
        }

        #endregion

        private void DrawSkin(Graphics g)
        {
            if (ImList == null)
                return;

            // With fewer than eight images the frame is skipped entirely, not drawn in part.
            if (ImList.Count < 8)
                return;

            var imTopLeft = (Image) ImList[0];
            var imLeft = (Image) ImList[1];
            var imBottomLeft = (Image) ImList[2];
            var imBottom = (Image) ImList[3];
            var imBottomRight = (Image) ImList[4];
            var imRight = (Image) ImList[5];
            var imTopRight = (Image) ImList[6];
            var imTop = (Image) ImList[7];
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
            // Nearest-neighbor sampling with a half-pixel offset stretches edge images without
            // blurring their pixels into neighboring rows.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.DrawImage(
                imTopLeft,
                Rectangle.FromLTRB(0, 0, imTopLeft.Width, imTopLeft.Height),
                0,
                0,
                imTopLeft.Width,
                imTopLeft.Height,
                GraphicsUnit.Pixel
                );
            g.DrawImage(
                imLeft,
                Rectangle.FromLTRB(0, imTopLeft.Height, imLeft.Width, Height - imBottomLeft.Height),
                0,
                0,
                imLeft.Width,
                imLeft.Height,
                GraphicsUnit.Pixel
                );
            g.DrawImage(
                imBottomLeft,
                Rectangle.FromLTRB(0, Height - imBottomLeft.Height, imBottomLeft.Width, Height),
                0,
                0,
                imBottomLeft.Width,
                imBottomLeft.Height,
                GraphicsUnit.Pixel
                );
            g.DrawImage(
                imBottom,
                Rectangle.FromLTRB(imBottomLeft.Width, Height - imBottom.Height, Width - imBottomRight.Width, Height),
                0,
                0,
                imBottom.Width,
                imBottom.Height,
                GraphicsUnit.Pixel
                );
            g.DrawImage(
                imBottomRight,
                Rectangle.FromLTRB(Width - imBottomRight.Width, Height - imBottomRight.Height, Width, Height),
                0,
                0,
                imBottomRight.Width,
                imBottomRight.Height,
                GraphicsUnit.Pixel
                );
            g.DrawImage(
                imRight,
                Rectangle.FromLTRB(Width - imRight.Width, imTopRight.Height, Width, Height - imBottomRight.Height),
                0,
                0,
                imRight.Width,
                imRight.Height,
                GraphicsUnit.Pixel
                );
            g.DrawImage(
                imTopRight,
                Rectangle.FromLTRB(Width - imTopRight.Width, 0, Width, imTopRight.Height),
                0,
                0,
                imTopRight.Width,
                imTopRight.Height,
                GraphicsUnit.Pixel
                );
            // Example: Width 200, top-left 10 wide, top-right 12 wide gives a top strip from x=10
            // to x=188, so imTop's full width is stretched into 178 pixels.
            g.DrawImage(
                imTop,
                Rectangle.FromLTRB(imTopLeft.Width, 0, Width - imTopRight.Width, imTop.Height),
                0,
                0,
                imTop.Width,
                imTop.Height,
                GraphicsUnit.Pixel
                );
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            DrawSkin(pe.Graphics);
        }


        protected override void OnResize(System.EventArgs e)
        {
            // The edge rectangles depend on Width and Height, so the whole control is repainted,
            // not only the newly exposed area.
            Invalidate();
            base.OnResize(e);
        }
    }
}
