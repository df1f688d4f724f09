/*
 * Draws a two-state push button from one background image that is stretched over a bitmap twice
 * the control's height; the top half is shown when released and the bottom half when pressed.
 * Mouse down presses the button. Mouse up releases it unless it is grouped. A left-button drag
 * that leaves the client area cancels the press. Grouped buttons behave like radio buttons,
 * because a click releases the other pressed grouped buttons under the same BaseControl parent.
 * Each change to Pressed or Text repaints and refreshes at once, and the owned StringFormat is
 * disposed when it is replaced or when managed resources are released.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    public class Button : Abstracts.BaseControl
    {
        /// <summary>
        /// Pressed state saved at mouse down, so a drag out of a grouped button can put back the
        /// state it had before the press instead of leaving it pressed.
        /// </summary>
        private bool _WasPressed;
        private bool _Pressed;
        private bool _InGroup;
        private StringFormat _Format;
        public StringFormat Format
        {
            get { return _Format; }
            // Disposes the previous format before storing the new one, so assigning null only
            // disposes it, which is how ReleaseManagedResources frees it.
            private set
            {
                if (_Format != null)
                {
                    _Format.Dispose();
                    _Format = null;
                }

                _Format = value;
            }
        }

        public Button()
            : base()
        {
            this.ForeColor = Color.White;
            this.Font = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);

            this.Format = new StringFormat();
            this.Format.Alignment = StringAlignment.Center;
            this.Format.LineAlignment = StringAlignment.Center;
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                if (base.Text != value)
                {
                    base.Text = value;
                    Repaint();
                    this.Refresh();
                }
            }
        }

        public bool Pressed
        {
            get { return _Pressed; }
            set
            {
                if (_Pressed != value)
                {
                    _Pressed = value;
                    Repaint();
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Plain flag with no repaint; it decides whether mouse up releases the button, what a drag
        /// out restores, and whether a click releases grouped siblings.
        /// </summary>
        public bool InGroup
        {
            get { return _InGroup; }
            set { _InGroup = value; }
        }

        /// <summary>
        /// Rebuilds the cached background. It returns early when the client size is empty, or when
        /// not forced and a cached bitmap already matches Size.
        /// </summary>
        protected override void ReloadBackground(bool ForceReload)
        {
            if (this.ClientSize == Size.Empty)
                return;

            if (!ForceReload && (this.BackgroundBitmap != null)
                && (this.Size == this.BackgroundBitmap.Size))
                return;

            Bitmap Buttonbitmap = null;
            try
            {

                // Twice the control height holds both states stacked: an 80x30 button gets an
                // 80x60 bitmap, which OnDrawBackground splits at y=30.
                Buttonbitmap = Utils.CreateBitmap(this.Size.Width,
                    this.Size.Height * 2);

                using (Graphics g = Graphics.FromImage(Buttonbitmap))
                {
                    g.Clear(this.BackColor);

                    if (this.Background != null)
                    {
                        using (Bitmap bitmap = Utils.LoadBitmap(this.Background))
                        {
                            var padding = BackgroundPadding;
                            var SourceRect = new Rectangle(0, 0,
                                bitmap.Width, bitmap.Height);

                            // The source image is stretched over the whole doubled height, inset
                            // by BackgroundPadding; with padding 2 on every side, an 80x30 button
                            // draws into (2,2,76,56), so the image itself must contain both states
                            // one above the other.
                            var DestinationRect = new Rectangle(
                                padding.Left, padding.Top,
                                Width - padding.Horizontal, Height * 2 - padding.Vertical);


                            g.DrawImage(bitmap, DestinationRect, SourceRect,
                                GraphicsUnit.Pixel);
                        }
                    }
                }
            }
            catch
            { }
            finally
            {
                // Runs even after a failure, so a bitmap created before an exception is kept as it
                // stands, and null is stored if CreateBitmap itself threw.
                this.BackgroundBitmap = Buttonbitmap;
            }
        }

        protected override void OnDrawBackground(Graphics g)
        {
            if (this.BackgroundBitmap != null)
            {
                // The source is the upper half of the cache, and Pressed moves it to the lower
                // half: a 60-pixel-high cache gives (0,0,w,30) or (0,30,w,30).
                var SourceRect = new Rectangle(0, 0,
                    this.BackgroundBitmap.Width, this.BackgroundBitmap.Height / 2);
                if (Pressed)
                    SourceRect.Y = SourceRect.Height;

                g.DrawImage(this.BackgroundBitmap,
                    this.ClientRectangle, SourceRect,
                    GraphicsUnit.Pixel);
            }
        }

        protected override void OnDrawControl(Graphics g)
        {
            if (!string.IsNullOrEmpty(this.Text))
            {
                var rect = this.ClientRectangle;
                // Pressed text drops one scaled pixel so that it moves with the pressed half of
                // the background.
                if (Pressed)
                    rect.Y += Utils.ScaleY(1);

                using (var TextBrush = new SolidBrush(this.ForeColor))
                    g.DrawString(this.Text, this.Font, TextBrush, rect, this.Format);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.IsDisposed)
                return;

            // Saved before Pressed is set, because the setter overwrites the state that a drag out
            // of a grouped button must restore.
            _WasPressed = this.Pressed;
            this.Pressed = true;

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.IsDisposed)
                return;

            // A grouped button stays pressed after release; a click on another grouped sibling or
            // code that sets Pressed releases it.
            if (!this.InGroup)
                this.Pressed = false;

            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.IsDisposed)
                return;

            // A 1x1 rectangle at the pointer, so the hit test becomes a rectangle intersection
            // with the client area.
            var MouseRect = new Rectangle(e.X, e.Y, 1, 1);

            if (MouseButtons.Left == e.Button)
            {
                // Only a left-button drag outside the client area cancels: ungrouped buttons
                // release, grouped ones return to their state before the press. Moving back inside
                // does not press the button again.
                var NeedCancel = !this.ClientRectangle.IntersectsWith(MouseRect);
                if (NeedCancel)
                    this.Pressed = (this.InGroup && _WasPressed);
            }

            base.OnMouseMove(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Releases every other pressed grouped sibling before the base raises Click, so this
            // one stays pressed like a radio button.
            if (this.InGroup)
                UnpressGroupButtons();

            base.OnClick(e);
        }

        protected override void ReleaseManagedResources()
        {
            Format = null;

            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Looks only at direct children of a BaseControl parent; under any other parent nothing is
        /// released. Only other Button children that are both InGroup and Pressed are changed.
        /// </summary>
        private void UnpressGroupButtons()
        {
            var ParentControl = this.Parent as Abstracts.BaseControl;
            if (ParentControl != null)
                foreach (Control child in ParentControl.Controls)
                {
                    var control = child as Button;
                    if (control != null && control != this && control.InGroup
                        && control.Pressed)
                        control.Pressed = false;
                }
        }
    }
}
