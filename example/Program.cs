/*
 * Builds a two-frame demo on a 240 x 320 form and runs it. Main creates both frames first, because
 * each frame's Build takes the other one as its switch target. ControlsFrame places one of each
 * control and switches to ListFrame on a button. ListFrame's list sends the tapped item's text
 * back into ControlsFrame.Picked and switches back. The list frame starts hidden, and the controls
 * frame is shown only once the form itself has been shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Dallevia.MobileControls;
using Label = Dallevia.MobileControls.Label;
using Button = Dallevia.MobileControls.Button;
using TextBox = Dallevia.MobileControls.TextBox;
using PictureBox = Dallevia.MobileControls.PictureBox;
using ProgressBar = Dallevia.MobileControls.ProgressBar;

namespace Example
{
    /// <summary>
    /// The host: a 240 x 320 form with two frames, built before the form is shown.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Manual start position with Location at Point.Empty puts the form at the top-left
            // screen corner.
            var form = new Form { StartPosition = FormStartPosition.Manual, Location = Point.Empty, ClientSize = new Size(240, 320) };
            var controls = new ControlsFrame();
            var list = new ListFrame();
            form.Controls.Add(controls);
            form.Controls.Add(list);
            // Both frames cover the same client area, so a switch replaces one full-size frame
            // with the other.
            controls.Bounds = list.Bounds = new Rectangle(0, 0, 240, 320);
            // Both frames must exist before either Build runs, since each Build hooks a handler
            // that refers to the other frame.
            controls.Build(list);
            list.Build(controls);
            // Only the controls frame is visible at start, so the list frame appears only through
            // SwitchTo.
            list.Visible = false;
            // Show runs from the form's Shown event, so the frame is shown only once the form is
            // on screen.
            form.Shown += (s, e) => controls.Show();
            Application.Run(form);
        }
    }

    /// <summary>The first frame: one of each control, and labels below its height so it scrolls.</summary>
    class ControlsFrame : Frame
    {
        /// <summary>
        /// Public so ListFrame's item handler can write the picked item's text into it.
        /// </summary>
        public Label Picked;

        public override bool HasBackButton { get { return false; } }

        /// <summary>
        /// Returns the control with its own type, so callers can keep it, hook its events or chain
        /// a setter, as the scrolling label's Text does.
        /// </summary>
        T Place<T>(T control, int left, int top, int width, int height) where T : Control
        {
            Controls.Add(control);
            control.Bounds = new Rectangle(left, top, width, height);
            return control;
        }

        public void Build(Frame list)
        {
            Text = "Controls";
            Place(new Label { HtmlText = "<b>Mobile</b>&nbsp;controls", ShadowColor = Color.Silver }, 10, 5, 220, 20);
            Place(new ScrollingLabel(), 10, 30, 220, 20).Text = "A scrolling label whose text is far wider than the label itself";
            Place(new TextBox { Text = "Type here" }, 10, 55, 220, 25);
            // A non-zero MaskSymbol makes the box draw that symbol in place of each typed
            // character.
            Place(new TextBox { MaskSymbol = '*', Text = "secret" }, 10, 85, 220, 25);
            Place(new Checkbox { Text = "Check me" }, 10, 115, 220, 20);
            var bar = Place(new ProgressBar(), 10, 140, 150, 20);
            var more = Place(new Button { Text = "+10 %", BackColor = Color.SteelBlue }, 170, 140, 60, 20);
            // Each click adds 10 and wraps: 90 becomes 100, and 100 becomes 110 % 110, which is 0.
            // The tests show that a bar at 0 is hidden.
            more.Click += (s, e) => bar.Progress = (bar.Progress + 10F) % 110F;
            // Both buttons are InGroup, so pressing one releases the other, like a radio group.
            Place(new Button { Text = "One", InGroup = true, BackColor = Color.SteelBlue }, 10, 165, 105, 25);
            Place(new Button { Text = "Two", InGroup = true, BackColor = Color.SteelBlue }, 125, 165, 105, 25);
            // The picture is drawn in memory: a crimson circle on gold, 40 x 40 to match its
            // PictureBox.
            var picture = new Bitmap(40, 40);
            using (var g = Graphics.FromImage(picture))
            {
                g.Clear(Color.Gold);
                g.FillEllipse(Brushes.Crimson, 5, 5, 30, 30);
            }
            Place(new PictureBox { Image = picture }, 10, 195, 40, 40);
            Picked = Place(new Label { Text = "Nothing picked yet" }, 60, 195, 160, 40);
            var next = Place(new Button { Text = "Show the list", BackColor = Color.SteelBlue }, 10, 240, 220, 30);
            next.Click += (s, e) => SwitchTo(list);
            // The tops run from 280 + 30 = 310 for i = 1 up to 430 for i = 5, all below the
            // 320-pixel frame.
            for (int i = 1; i <= 5; i++)
                Place(new Label { Text = "Drag up to see line " + i }, 10, 280 + i * 30, 220, 20);
            // Repaints the frame and all its children once every control is placed.
            Invalidate(true);
        }
    }

    /// <summary>The second frame: a list of twenty items; a tap goes back with the item's text.</summary>
    class ListFrame : Frame
    {
        public override bool HasBackButton { get { return true; } }

        public void Build(ControlsFrame controls)
        {
            var list = new ItemList();
            Controls.Add(list);
            list.Bounds = new Rectangle(0, 0, 240, 320);
            // ItemList.Load reads this argument as the number of items, here twenty rows named
            // "item 1" to "item 20".
            list.Load(20);
            // Keys go to the focused control, so the list takes focus whenever its frame is shown.
            Activated += () => list.Focus();
            // ItemClicked hands over the item as an object, so it is cast back to Item to read its
            // text.
            list.ItemClicked += item =>
            {
                controls.Picked.Text = "Picked " + ((Item)item).Text;
                // SwitchBackTo returns to the controls frame, which now shows the updated Picked
                // label.
                SwitchBackTo(controls);
            };
        }
    }

    /// <summary>
    /// A list row that only carries its text; Height and Top pass through the base class's _Height
    /// and _Top fields.
    /// </summary>
    class Item : SmoothListItem
    {
        public readonly string Text;

        public Item(SmoothListBox parent, string text) : base(parent) { Text = text; }

        public override int Height { get { return _Height; } }
        public override int Top { get { return _Top; } }
    }

    /// <summary>Draws its items itself, the focused one highlighted.</summary>
    class ItemList : SmoothListBox
    {
        /// <summary>
        /// Data must be a boxed int: a null or any other type fails at the cast in the loop.
        /// </summary>
        public override void Load(object Data)
        {
            // The base Load runs before the items are added.
            base.Load(Data);
            for (int i = 1; i <= (int)Data; i++)
                _Items.Add(new Item(this, "item " + i));
            Invalidate(true);
        }

        protected override void DrawItem(object item)
        {
            var row = (Item)item;
            // A row is highlighted when its index in _Items equals _FocusedItem; no row matches
            // while that index is -1.
            bool focused = _Items.IndexOf(item) == _FocusedItem;
            // Subtracting SPACING from the height leaves a gap below each row that is not filled.
            var rect = new Rectangle(0, row.Top, Width, row.Height - SPACING);
            ControlsGraphics.FillRectangle(focused ? Brushes.SteelBlue : Brushes.White, rect);
            ControlsGraphics.DrawString(row.Text, Font, focused ? Brushes.White : Brushes.Black, 10, row.Top + 15);
        }
    }
}
