/*
 * Owner-drawn text field with no native edit control. OnKeyPress edits Text directly, and each
 * change repaints the box and invalidates a ScrollableControl parent. OnDrawControl shows the
 * plain or masked text with a trailing "|" caret while focused, and adds a two-line border in
 * multiline mode. A click shows the input panel, takes focus, and drags the parent up when the
 * control's lower region would fall below the visible desktop. MultiLine switches alignment,
 * wrapping, transparency and background together.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Dallevia.MobileControls
{
    public class TextBox : Abstracts.BaseControl
    {
        #region Fields

        /// <summary>
        /// TEXT_OFFSET is the inner margin on the left and right, and also on the top and bottom in
        /// multiline mode.
        /// </summary>
        private int TEXT_OFFSET = Utils.ScaleX(5);
        private int CARRET_OFFSET = Utils.ScaleX(1);
        private int CARRET_SPACING = Utils.ScaleY(5);
        private int CARRET_WIDTH = Utils.ScaleX(1);

        private bool _MultiLine;
        /// <summary>
        /// '\0' means no masking.
        /// </summary>
        private char _MaskSymbol;

        private StringFormat _Format;
        private string[] _Lines = new string[0];

        #endregion Fields

        #region Properties

        public StringFormat Format
        {
            get { return _Format; }
            // Disposes the previous format before storing the new one, so assigning null frees it.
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

        public char MaskSymbol
        {
            get { return _MaskSymbol; }
            set
            {
                if (_MaskSymbol != value)
                {
                    _MaskSymbol = value;
                    Repaint();
                    this.Refresh();
                }
            }
        }

        #endregion Properties

        #region Initialization

        public TextBox()
            : base()
        {
            _MaskSymbol = '\0';

            this.Font = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Regular);
            this.CanGetFocus = false;
            this.Format = new StringFormat();
            this.Format.Alignment = StringAlignment.Near;
            this.Format.LineAlignment = StringAlignment.Center;
        }

        #endregion Initialization

        #region Properties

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

                    if (this.Parent is ScrollableControl)
                        (this.Parent as ScrollableControl).Invalidate();
                }
            }
        }

        public bool MultiLine
        {
            get { return _MultiLine; }
            set
            {
                if (_MultiLine != value)
                {
                    _MultiLine = value;
                    if (_MultiLine)
                    {
                        // Multiline drops the background image, becomes transparent, anchors text
                        // top-left, and replaces the flags with NoClip. Single-line mode is
                        // opaque, centres text vertically, and replaces the flags with NoWrap.
                        if (this.Background != null)
                            this.Background = null;

                        this.IsTransparent = true;

                        this.Format.Alignment = StringAlignment.Near;
                        this.Format.LineAlignment = StringAlignment.Near;
                        this.Format.FormatFlags = StringFormatFlags.NoClip;
                    }
                    else
                    {
                        this.IsTransparent = false;

                        this.Format.Alignment = StringAlignment.Near;
                        this.Format.LineAlignment = StringAlignment.Center;
                        this.Format.FormatFlags = StringFormatFlags.NoWrap;
                    }

                    Repaint();
                    this.Refresh();
                }
            }
        }

        #endregion Properties

        #region Overridden

        protected override void OnDrawControl(Graphics g)
        {
            var rect = this.ClientRectangle;

            #region Draw MultiLine Textbox borders

            if (this.MultiLine)
            {
                // Shrinking by one keeps the silver outline's right and bottom edges inside the
                // control; the white outline sits one pixel inside it.
                rect.Width -= 1; rect.Height -= 1;
                using (var SilverPen = new Pen(Color.Silver))
                    g.DrawRectangle(SilverPen, rect);

                rect.Inflate(-1, -1);
                using (var WhitePen = new Pen(Color.White))
                    g.DrawRectangle(WhitePen, rect);
            }

            #endregion Draw MultiLine Textbox borders

            var txt = this.Text;

            #region Hide Text When Masked

            // Masking applies only to single-line text and keeps the length, so "abc" with '*'
            // shows "***".
            if ((this.MaskSymbol != '\0') && !this.MultiLine)
                txt = new string(this.MaskSymbol, this.Text.Length);

            #endregion Hide Text When Masked

            #region Draw carret

            // The caret is drawn as a "|" character after the text, so it always follows the last
            // character.
            if (this.Focused)
                txt += "|";

            #endregion Draw carret

            #region Draw Text

            // Restarts from the full client rectangle, discarding the border adjustments.
            rect = this.ClientRectangle;

            if (!string.IsNullOrEmpty(txt))
            {
                if (this.MultiLine)
                {
                    // With a margin of 5, a 100x40 box draws text in (5,5,90,30) when multiline
                    // and (5,0,90,40) when single-line.
                    rect.Y += TEXT_OFFSET;
                    rect.Height -= TEXT_OFFSET * 2;
                }
                rect.X += TEXT_OFFSET;
                rect.Width -= TEXT_OFFSET * 2;

                using (var TextBrush = new SolidBrush(this.ForeColor))
                    g.DrawString(txt, this.Font, TextBrush, rect, this._Format);
            }

            #endregion Draw Text
        }

        /// <summary>
        /// Repainting on focus changes adds or removes the caret.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            this.Repaint();
            this.Refresh();

            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.Repaint();
            this.Refresh();

            base.OnLostFocus(e);
        }

        protected override void OnClick(EventArgs e)
        {
            InputPanel.Visible = true;
            this.Focus();

            base.OnClick(e);

            // Space left is the visible desktop bottom minus the control's screen top plus 50
            // scaled pixels. With the desktop bottom at 200 and the control at 180 it is -30, and
            // the parent is dragged by -30; zero or more leaves the parent alone.
            var visibleDesktopBottom = InputPanel.Instance.VisibleDesktop.Bottom;
            var controlScreenPositionBottom = this.PointToScreen(new Point(0, 0)).Y + Utils.ScaleY(50);
            var leftSpace = visibleDesktopBottom - controlScreenPositionBottom;

            if (leftSpace < 0)
            {
                (this.Parent as Abstracts.BaseControl).DragBy(0, leftSpace);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            switch (e.KeyChar)
            {
                //backspace
                case (char)8:
                    // Backspace on empty text is ignored.
                    if (!string.IsNullOrEmpty(this.Text))
                        this.Text = this.Text.Remove(this.Text.Length - 1);
                    break;
                //enter
                case (char)13:
                    // Enter in single-line mode adds nothing, but the base handler still runs.
                    if (this.MultiLine)
                        this.Text += '\n';
                    break;
                //tab
                case (char)9:
                    // Tab moves focus forward and returns before the base handler, so no KeyPress
                    // handling follows.
                    this.Parent.SelectNextControl(this, true, false, false, true);
                    return;
                default:
                    // Every other character, including control characters, is appended as typed.
                    this.Text += e.KeyChar;
                    break;
            }

            base.OnKeyPress(e);
        }

        protected override void ReleaseManagedResources()
        {
            // Assigning null disposes the owned format.
            Format = null;

            base.ReleaseManagedResources();
        }

        #endregion Overridden
    }
}
