/*
 * Shows one bitmap at its original size from the top-left corner of a transparent control that
 * never takes focus. The image setter disposes the bitmap it replaces and repaints only when the
 * new image is not null. Releasing managed resources assigns null so that the last bitmap is
 * disposed.
 */
using System.Drawing;

namespace Dallevia.MobileControls
{
    public class PictureBox : Abstracts.BaseControl
    {
        private Bitmap _Image;

        public Bitmap Image
        {
            get { return _Image; }
            set
            {
                Utils.DisposeObject(_Image);
                _Image = value;
                if (_Image != null)
                {
                    this.Repaint();
                    this.Refresh();
                }
            }
        }

        public PictureBox()
        {
            this.CanGetFocus = false;
            this.IsTransparent = true;
        }

        protected override void ReleaseManagedResources()
        {
            this.Image = null;

            base.ReleaseManagedResources();
        }

        protected override void OnDrawControl(System.Drawing.Graphics g)
        {
            if (_Image != null)
            {
                g.DrawImage(_Image, 0, 0);
            }
        }
    }
}
