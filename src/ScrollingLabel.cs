namespace Dallevia.MobileControls
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    /// <summary>
    /// This is a label that can scroll the text inside.  Set the ScrollDirection to LeftRight
    /// or UpDown to configure the scrolling direction.
    /// </summary>
    public class ScrollingLabel : Label
    {
        private int _ScrollPosition;
        private Timer _Timer;
        private int _TextSize;
        private int _Maximum;
        private ScrollDirection _ScrollDirection;
        private bool _MovingToLeft = true;
        private int _PixelsPerScroll = 5;

        /// <summary>
        /// Constructor for the class
        /// </summary>
        public ScrollingLabel()
        {
            _Timer = new Timer();
            _Timer.Interval = 200;
            _Timer.Tick += new EventHandler(this.Timer_Tick);

            this.Format.Alignment = StringAlignment.Center;
            this.Format.LineAlignment = StringAlignment.Center;
        }

        /// <summary>
        /// Interval between each scroll refresh
        /// </summary>
        public int ScrollInterval
        {
            get { return _Timer.Interval; }
            set { _Timer.Interval = value; }
        }

        /// <summary>
        /// Direction in which text will be scrolled
        /// </summary>
        public ScrollDirection ScrollDirection
        {
            get { return _ScrollDirection; }
            set
            {
                _ScrollDirection = value;

                // Measure again before toggling the timer, because _TextSize and _Maximum depend
                // on the direction.
                this.InitTextBounds();

                if (_ScrollDirection == ScrollDirection.LeftRight)
                {
                    this.Format.Alignment = StringAlignment.Center;
                    this.Format.LineAlignment = StringAlignment.Center;
                    CanGetFocus = false;
                    IsDraggable = false;
                    ToggleAutoScroll();
                }
                else
                {
                    // Vertical text is scrolled by arrow keys or dragging, so it needs focus and
                    // dragging; it is anchored top-left so offset 0 shows its first line.
                    CanGetFocus = true;
                    IsDraggable = true;
                    this.Format.Alignment = StringAlignment.Near;
                    this.Format.LineAlignment = StringAlignment.Near;
                }
            }
        }

        /// <summary>
        /// Overrides the text to update the component validatiosn.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                // New text starts at its beginning; the bounds are measured again because the text
                // length changed.
                _ScrollPosition = 0;
                this.InitTextBounds();

                if (_ScrollDirection == ScrollDirection.LeftRight) ToggleAutoScroll();
            }
        }

        /// <summary>
        /// Scolls the text by hand using the arrow keys.
        /// </summary>
        /// <param name="e">Key fired by the control.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.KeyData == Keys.Up) || (e.KeyData == Keys.Down))
            {
                // Down moves the text up (negative offset) and Up moves it down, by 50 pixels
                // scaled to the screen's vertical factor. The call sits between DragStart and
                // DragEnd so it takes the same path as a touch drag, and DragEnd runs in OnKeyUp.
                var moveBy = Utils.ScaleY((e.KeyData == Keys.Down) ? -50 : 50);
                DragStart();
                DragMove(0, moveBy);
            }
            else
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Stops to scroll when an arrow key is fired.
        /// </summary>
        /// <param name="e">Key fired.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if ((e.KeyData == Keys.Up) || (e.KeyData == Keys.Down))
            {
                DragEnd();
            }
            else
                base.OnKeyUp(e);
        }

        /// <summary>
        /// Overrides the control OnResize event to update the scroll label.
        /// </summary>
        protected override void OnResize()
        {
            base.OnResize();

            // A new size changes _Maximum and whether the text still overflows.
            this.InitTextBounds();
            if (_ScrollDirection == ScrollDirection.LeftRight) ToggleAutoScroll();
        }

        /// <summary>
        /// Enabled or shutdown the internal timer based on the parent visibility.
        /// </summary>
        /// <param name="e">Event parameters.</param>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // Stop the timer while the control has no parent so ticks do not paint a detached
            // control.
            _Timer.Enabled = (Parent != null);
        }

        /// <summary>
        /// Release all the internal control resources.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            if (_Timer != null)
            {
                _Timer.Enabled = false;
                _Timer.Dispose();
            }
            base.ReleaseManagedResources();
        }

        /// <summary>
        /// Draw the control in the especified graphic device.
        /// </summary>
        /// <param name="g">Graphic device where the control will be drawed.</param>
        protected override void OnDrawControl(Graphics g)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                Rectangle rectDraw = this.ClientRectangle;

                switch (_ScrollDirection)
                {
                    case ScrollDirection.LeftRight:
                        // Widen the drawing area to the full text width so centred text does not
                        // clip before it is shifted left.
                        rectDraw.Width = (_TextSize > Width) ? _TextSize : Width;
                        rectDraw.X -= _ScrollPosition;
                        break;
                    case ScrollDirection.UpDown:
                        // The drawing height follows the measured text so text taller than the
                        // control can be offset upward by _ScrollPosition.
                        rectDraw.Height = (_TextSize > 0) ? _TextSize : Height;
                        rectDraw.Y -= _ScrollPosition;
                        break;
                    default:
                        rectDraw.X = rectDraw.X + this.TextOffset;
                        rectDraw.Width = rectDraw.Width - this.TextOffset;
                        break;
                }
                // Shadow draw.

                if (ShadowColor != Color.Transparent)
                {
                    rectDraw.X += Utils.ScaleX(1);
                    rectDraw.Y += Utils.ScaleY(1);
                    using (var brushShadow = new SolidBrush(ShadowColor))
                    {
                        g.DrawString(Text, this.Font, brushShadow, rectDraw, this.Format);
                    }
                    // Undo the offset so the foreground text lands at the unshifted rectangle.
                    rectDraw.X -= Utils.ScaleX(1);
                    rectDraw.Y -= Utils.ScaleY(1);
                }
                // text draw.
                using (var brushFore = new SolidBrush(this.ForeColor))
                {
                    g.DrawString(Text, this.Font, brushFore, rectDraw, this.Format);
                }
            }
        }

        /// <summary>
        /// Scolls the text.
        /// </summary>
        /// <param name="e">Mouse event.</param>
        protected override void OnDragMove(MouseEventArgs e)
        {
            base.OnDragMove(e);
            // The drag offset is negated so that dragging the finger one way moves the text the
            // same way on screen.
            MoveTextByHand((_ScrollDirection == ScrollDirection.LeftRight) ? -e.X : -e.Y);
        }

        /// <summary>
        /// Get the boundaries of the control based on the component text.
        /// </summary>
        private void InitTextBounds()
        {
            // get the size of text being displayed
            Size size;

            switch (_ScrollDirection)
            {
                case ScrollDirection.LeftRight:
                    // Measure within a 5000 pixel extent along the scroll axis so the text is laid
                    // out at its full length instead of wrapping or clipping to the control; text
                    // longer than that is not measured past it.
                    size = Utils.MeasureString(this, Text, new Rectangle(0, 0, 5000, Height));

                    _TextSize = size.Width;
                    // _Maximum is the visible extent along the scroll axis; scrolling is possible
                    // only when _TextSize exceeds it.
                    _Maximum = this.Width;
                    break;
                case ScrollDirection.UpDown:
                    size = Utils.MeasureString(this, Text, new Rectangle(0, 0, Width, 5000));
                    _TextSize = size.Height;
                    _Maximum = this.Height;
                    break;
            }
        }

        /// <summary>
        /// Turns on or off the autoscrol feature of the control based on the current text settings.
        /// </summary>
        private void ToggleAutoScroll()
        {
            if (_ScrollDirection == this.ScrollDirection)
            {
                // The timer runs only when the control has a usable size and the text overflows
                // it.
                _Timer.Enabled = ((Width > 1) && (Height > 1)) && ((TextSize.Width > Width) || (TextSize.Height > Height));
            }
        }

        /// <summary>
        /// Scrolls the text based on user input.
        /// </summary>
        /// <param name="moveBy">Pixels to scroll the text.</param>
        private void MoveTextByHand(int moveBy)
        {
            if (_TextSize > _Maximum)
            {
                _ScrollPosition += moveBy;
                // Clamp the position to [0, _TextSize - _Maximum] so dragging never scrolls past
                // either end of the text; nothing moves when the text fits.
                if (_ScrollPosition >= (_TextSize - _Maximum))
                    _ScrollPosition = (_TextSize - _Maximum);
                else if (_ScrollPosition <= 0)
                    _ScrollPosition = 0;

                // Repaint and then Refresh so the new offset shows at once, during the drag.
                this.Repaint();
                this.Refresh();
            }
        }

        /// <summary>
        /// Timer function to scroll automatically the text.
        /// </summary>
        /// <param name="sender">Timer component sending the event</param>
        /// <param name="e">Event parameters.</param>
        private void Timer_Tick(object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }

            // Vertical text is scrolled by hand only, so a tick in this mode turns the timer off.
            if (_ScrollDirection == ScrollDirection.UpDown)
            {
                _Timer.Enabled = false;
                return;
            }

            // go back and forth with message
            if (_TextSize > _Maximum)
            {
                if (_MovingToLeft)
                {
                    _ScrollPosition += _PixelsPerScroll;
                    if (_ScrollPosition > (_TextSize - _Maximum))
                        _MovingToLeft = false;
                }
                else
                {
                    _ScrollPosition -= _PixelsPerScroll;
                    if (_ScrollPosition < 0)
                        _MovingToLeft = true;
                }

                this.Repaint();
                this.Refresh();
            }
        }
    }
}
