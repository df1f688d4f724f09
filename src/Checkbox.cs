/*
 * Checkbox is a Label that keeps a square box of 16 scaled pixels at its left edge. It draws an
 * optional image into the box and a black cross over it when checked, and the label text starts to
 * the right of the box through TextOffset. Each click flips Checked before the base raises Click,
 * so handlers see the new value.
 */
using System.Drawing;

namespace Dallevia.MobileControls
{
    public class Checkbox : Label
    {
        private bool _Checked;

        private Bitmap _Image;

        /// <summary>
        /// Side of the square box, shared by the text offset and the drawing code.
        /// </summary>
        private int _CheckboxSize = Utils.ScaleY(16);

        public Bitmap Image
        {
            get { return _Image; }
            set
            {
                // The old image is disposed, so the checkbox owns any bitmap given to it;
                // assigning null disposes without repainting.
                Utils.DisposeObject(_Image);
                _Image = value;
                if (_Image != null)
                {
                    this.Repaint();
                    this.Invalidate();
                }
            }
        }

        public Checkbox()
            : base()
        {
            // Text begins 2 scaled pixels past the box.
            this.TextOffset = _CheckboxSize + Utils.ScaleX(2);
        }

        public bool Checked
        {
            get { return _Checked; }
            set
            {
                if (_Checked != value)
                {
                    _Checked = value;
                    this.Repaint();
                    this.Refresh();
                }
            }
        }

        protected override void OnClick(System.EventArgs e)
        {
            this.Checked = !this.Checked;
            base.OnClick(e);
        }

        protected override void OnDrawControl(Graphics g)
        {
            var CheckboxRect = this.ClientRectangle;
            CheckboxRect.Width = _CheckboxSize - 1;
            // Centres the box vertically: a 30-pixel-high control with a 16-pixel box gives Y = 15
            // - 8 = 7.
            CheckboxRect.Y = (CheckboxRect.Height / 2) - (_CheckboxSize / 2);
            CheckboxRect.Height = _CheckboxSize - 1;

            if (this.Image != null)
                g.DrawImage(this.Image, CheckboxRect, new Rectangle(0, 0, this.Image.Width, this.Image.Height), GraphicsUnit.Pixel);

            if (Checked)
                using (var Pen = new Pen(Color.Black, 2))
                {
                    // The cross is inset 3 scaled pixels from each side, so on the 15-pixel
                    // rectangle it spans 9 pixels corner to corner.
                    var offset = new Point(Utils.ScaleX(3), Utils.ScaleY(3));
                    CheckboxRect.X += offset.X;
                    CheckboxRect.Width -= offset.X * 2;
                    CheckboxRect.Y += offset.Y;
                    CheckboxRect.Height -= offset.Y * 2;

                    g.DrawLine(Pen, CheckboxRect.Left, CheckboxRect.Top,
                               CheckboxRect.Right, CheckboxRect.Bottom);
                    g.DrawLine(Pen, CheckboxRect.Right, CheckboxRect.Top,
                               CheckboxRect.Left, CheckboxRect.Bottom);
                }

            // The base Label draws the text after the box, at TextOffset.
            base.OnDrawControl(g);
        }

        protected override void ReleaseManagedResources()
        {
            Image = null;

            base.ReleaseManagedResources();
        }

    }

}
