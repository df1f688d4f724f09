/*
 * xUnit tests for the frame and container controls: InputPanel, Frame switching and lifetime,
 * Panel dragging and scrolling, and SmoothListBox keys, drags and data requests. Page and List are
 * small subclasses that expose protected state to the assertions. Page exposes its offscreen
 * bitmap and logs drag events, and List exposes its items, focus index and visible area. Each test
 * puts its controls on a window from Ui.Host and checks pixels with the Pixels and ScreenPixel
 * helpers from ControlsTests. InputPanel.Visible is static, so the tests that change it set it
 * back to a known value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static Dallevia.MobileControls.Tests.ControlsTests;

namespace Dallevia.MobileControls.Tests
{
    /// <summary>A caller's frame: shows what it last drew and logs its drags.</summary>
    class Page : Frame
    {
        /// <summary>
        /// Cleared on every drag start, then fed one point per move and a final (1000, 1000) marker
        /// on drag end.
        /// </summary>
        public readonly List<Point> Drags = new List<Point>();
        public override bool HasBackButton { get { return false; } }
        /// <summary>
        /// Lets a test compare the last frame the page drew offscreen with another frame's Layout.
        /// </summary>
        public Bitmap Shown { get { return OffscreenBitmap; } }
        protected override void OnDragStart(MouseEventArgs e) { base.OnDragStart(e); Drags.Clear(); }
        protected override void OnDragMove(MouseEventArgs e) { base.OnDragMove(e); Drags.Add(e.Location); }
        /// <summary>
        /// The (1000, 1000) marker is distinct from any move offset, so tests can both spot the end
        /// and subtract it from sums.
        /// </summary>
        protected override void OnDragEnd(MouseEventArgs e) { base.OnDragEnd(e); Drags.Add(new Point(1000, 1000)); }
    }

    /// <summary>A caller's list: Load takes the number of rows, each drawn in a colour of its own.</summary>
    class List : SmoothListBox
    {
        class Row : SmoothListItem
        {
            public Row(SmoothListBox parent) : base(parent) { }
            public override int Height { get { return _Height; } }
            public override int Top { get { return _Top; } }
        }

        /// <summary>
        /// These properties expose the protected list state so the tests can assert on it.
        /// </summary>
        public List<object> Items { get { return _Items; } }
        public int FocusedIndex { get { return _FocusedItem; } }
        public Rectangle View { get { return _VisibleArea; } }

        /// <summary>
        /// A null Data loads zero rows; any other value must be a boxed int giving the row count.
        /// </summary>
        public override void Load(object Data)
        {
            base.Load(Data);
            // Clearing the rows first makes repeated Load calls replace the rows, not add to them.
            _Items.Clear();
            for (int i = 0; i < (Data == null ? 0 : (int)Data); i++)
                _Items.Add(new Row(this));
            Invalidate(true);
        }

        protected override void DrawItem(object item)
        {
            var row = (SmoothListItem)item;
            // Draws on ControlsGraphics when there is one, otherwise on the offscreen buffer.
            var g = ControlsGraphics ?? OffscreenGraphics;
            using (var brush = new SolidBrush(_Items.IndexOf(item) == _FocusedItem ? Color.Navy : Color.White))
                g.FillRectangle(brush, 0, row.Top - (ControlsGraphics == null ? _VisibleArea.Y : 0), Width, row.Height - SPACING);
        }

        /// <summary>
        /// Public wrapper so a test can raise DataRequested through the protected OnDataRequested.
        /// </summary>
        public void Request(int page) { OnDataRequested(page); }
    }

    public class ContainersTests
    {
        [Fact]
        public void InputPanelVisibilityRaisesEnabledChangedAndShrinksTheDesktop()
        {
            // Starts from a hidden panel, so the full desktop is measured first.
            InputPanel.Visible = false;
            var full = InputPanel.Instance.VisibleDesktop;
            int raised = 0;
            EventHandler count = (s, e) => raised++;
            InputPanel.Instance.EnabledChanged += count;
            try
            {
                InputPanel.Visible = true;
                // Setting the same value a second time raises no event, so the count stays at 1.
                InputPanel.Visible = true;
                Assert.Equal(1, raised);
                // A visible panel takes ScaleY(80) pixels off the height of the visible desktop.
                Assert.Equal(full.Height - Utils.ScaleY(80), InputPanel.Instance.VisibleDesktop.Height);
                InputPanel.Visible = false;
                Assert.Equal(2, raised);
                Assert.Equal(full, InputPanel.Instance.VisibleDesktop);
            }
            finally
            {
                // InputPanel.Instance outlives the test, so the handler is removed even when an
                // assertion fails.
                InputPanel.Instance.EnabledChanged -= count;
            }
        }

        [Fact]
        public void ShortListIsTappedAndNavigatedFromNoFocusedItem()
        {
            var list = new List();
            object clicked = null;
            list.ItemClicked += item => clicked = item;
            using (Ui.Host(200, 200, list))
            {
                list.Bounds = new Rectangle(0, 0, 200, 200);
                list.Load(3);
                // Point (50, 70) lands on the second of three rows, so the click both focuses
                // index 1 and raises ItemClicked with that row.
                Ui.Click(list, 50, 70);
                Assert.Equal(1, list.FocusedIndex);
                Assert.Same(list.Items[1], clicked);

                list.Focus();
                Func<Keys, int> press = key =>
                {
                    // Return goes through DoKeyDown and DoKeyUp, the arrows through Ui.Type; the
                    // lambda returns the focus index after the key.
                    if (key == Keys.Return) { list.DoKeyDown(new KeyEventArgs(key)); list.DoKeyUp(new KeyEventArgs(key)); }
                    else Ui.Type(Ui.Arrows[key]);
                    return list.FocusedIndex;
                };
                foreach (var key in new[] { Keys.Down, Keys.Up, Keys.Left, Keys.Right, Keys.Return })
                {
                    // Reloading before each key starts every press from a fresh list, so the
                    // earlier keys leave no focus behind.
                    list.Load(3);
                    press(key);
                }
                // After a reload and a Return with nothing focused, the focus index is still -1.
                Assert.Equal(-1, list.FocusedIndex);
                list.Load(3);
                // From no focus, Right lands on the last row (2 of 3), and Left from there lands
                // on the first row (0).
                Assert.Equal(2, press(Keys.Right));
                Assert.Equal(0, press(Keys.Left));
                list.Load(3);
                Assert.Equal(0, press(Keys.Down));
                // Return on the focused first row raises ItemClicked with that row.
                press(Keys.Return);
                Assert.Same(list.Items[0], clicked);
            }
        }

        [Fact]
        public void EmptyListSaysNoItemsFound()
        {
            var list = new List();
            using (Ui.Host(200, 200, list))
            {
                list.Bounds = new Rectangle(0, 0, 200, 200);
                // Null loads zero rows.
                list.Load(null);
                list.Refresh();
                // A pixel with red below 100 shows that something dark, such as text, is drawn on
                // the empty list's layout.
                Assert.Contains(Pixels(list.Layout), c => Color.FromArgb(c).R < 100);

                // Loading rows invalidates the list, which then shows them, not its old buffer.
                list.Load(3);
                Ui.Pump(100);
                // White is List's colour for an unfocused row, read from the screen rather than
                // from the layout.
                Assert.Equal(Color.White.ToArgb(), ScreenPixel(list, 50, 10));
            }
        }

        [Fact]
        public void TransitionsEndOnTheWholeDestination()
        {
            var one = new Page { BackColor = Color.Red };
            var two = new Page { BackColor = Color.Blue };
            // A child below the frame makes it draggable, so it keeps a cached picture of its children.
            one.Controls.Add(new Label { Bounds = new Rectangle(0, 150, 10, 10) });
            using (Ui.Host(100, 100, one, two))
            {
                one.Bounds = new Rectangle(0, 0, 100, 100);
                one.Show();
                // Every AnimationEfect, including None, must end on the destination's full
                // picture, in both directions.
                foreach (var efect in new[] { AnimationEfect.Slide, AnimationEfect.ShrinkStretch, AnimationEfect.HideShow, AnimationEfect.None })
                {
                    one.Efect = two.Efect = efect;
                    // Each switch starts from a freshly invalidated source, so the offscreen frame
                    // compared afterwards comes from this transition.
                    one.Invalidate();
                    one.SwitchTo(two);
                    // The source's last offscreen frame must equal the destination's whole Layout,
                    // pixel for pixel.
                    Assert.Equal(Pixels(two.Layout), Pixels(one.Shown));
                    two.Invalidate();
                    two.SwitchBackTo(one);
                    Assert.Equal(Pixels(one.Layout), Pixels(two.Shown));
                }
            }
        }

        [Fact]
        public void SwitchFromAShorterFrameShowsTheDestinationsList()
        {
            var one = new Page();
            var two = new Page();
            var list = new List();
            two.Controls.Add(list);
            // The list fills frame two, which is hidden until the switch.
            two.Bounds = list.Bounds = new Rectangle(0, 0, 100, 100);
            list.Load(3);
            two.Visible = false;
            using (Ui.Host(100, 100, one, two))
            {
                // The source frame is only 60 high, shorter than the 100-high destination.
                one.Bounds = new Rectangle(0, 0, 100, 60);
                one.Show();
                one.SwitchTo(two);
                Ui.Pump(100);
                // Navy, List's colour for the focused row, must show on screen at the top of the
                // list after the switch from the shorter frame.
                Assert.Equal(Color.Navy.ToArgb(), ScreenPixel(list, 50, 10));
            }
        }

        [Fact]
        public void PointerAndCodeDragsReachTheDragHandlers()
        {
            var page = new Page();
            // Label is the child under the pointer; its text notes that it cannot take focus.
            var label = new Label { Text = "Cannot take focus" };
            page.Controls.Add(label);
            using (Ui.Host(100, 100, page))
            {
                // The 150-high label in the 100-high page makes the page draggable.
                label.Bounds = new Rectangle(0, 0, 100, 150);
                page.Bounds = new Rectangle(0, 0, 100, 100);
                Ui.MoveTo(label, 50, 60);
                Ui.Button(true);
                Ui.MoveTo(label, 50, 50);
                Ui.MoveTo(label, 50, 30);
                Ui.Button(false);
                // The pointer moves 60 to 50 to 30, so the logged move offsets sum to (0, -20);
                // the 1000 subtracted removes the end marker.
                Assert.Equal(new Point(0, -20), new Point(page.Drags.Sum(p => p.X) - 1000, page.Drags.Sum(p => p.Y) - 1000));
                Assert.Equal(new Point(1000, 1000), page.Drags.Last());

                page.DragBy(0, 20);
                // A code drag of 20 is logged as moves of 0, 2, 4, 8 and 6, which add up to 20,
                // followed by the end marker.
                Assert.Equal(new[] { 0, 2, 4, 8, 6, 1000 }, page.Drags.Select(p => p.Y));
                page.DragStart();
                page.DragEnd();
                // A DragStart followed at once by DragEnd leaves IsDragging false.
                Assert.False(page.IsDragging);
            }
        }

        [Fact]
        public void PanelScrollsItsChildrenAndGivesFocusBack()
        {
            var panel = new Panel { BackColor = Color.Red };
            var box = new TextBox();
            var far = new Label { Text = "Far" };
            panel.Controls.Add(box);
            panel.Controls.Add(far);
            using (Ui.Host(100, 100, panel))
            {
                box.Bounds = new Rectangle(0, 0, 100, 30);
                far.Bounds = new Rectangle(0, 150, 100, 20);
                panel.Bounds = new Rectangle(0, 0, 100, 100);
                // The far label at Top 150 lies below the 100-high panel, which makes the panel
                // draggable.
                Assert.True(panel.IsDraggable);
                Ui.Click(box, 10, 10);

                panel.DragBy(0, -50);
                Ui.Pump();
                // Dragging by -50 moves every child up by 50: far goes from 150 to 100 and box
                // from 0 to -50, while box keeps focus.
                Assert.Equal(100, far.Top);
                Assert.Equal(-50, box.Top);
                Assert.True(box.Focused);
                panel.DragBy(0, -50);
                // The second drag of -50 stops with far at 70, not 50, so scrolling ends before
                // the whole drag is used.
                Assert.Equal(70, far.Top);
                Assert.Equal(Color.Red.ToArgb(), panel.Layout.GetPixel(50, 50).ToArgb());

                var before = Pixels(panel.Layout);
                far.Text = "Changed";
                // UpdateControlsBitmap redraws the changed child into the panel's Layout; the test
                // checks that the Layout differs afterwards.
                panel.UpdateControlsBitmap(far);
                Assert.NotEqual(before, Pixels(panel.Layout));
            }
        }

        [Fact]
        public void PanelScrollsToChildrenBeyondEveryEdge()
        {
            // Whichever is added first, a child above and left of the panel keeps the one below
            // and right of it in reach.
            foreach (var nearFirst in new[] { true, false })
            {
                var panel = new Panel();
                var near = new Label { Text = "Above and left" };
                var far = new Label { Text = "Below and right" };
                // Both add orders are run, so the result cannot depend on which child is first in
                // Controls.
                panel.Controls.AddRange(nearFirst ? new Control[] { near, far } : new Control[] { far, near });
                using (Ui.Host(100, 100, panel))
                {
                    near.Bounds = new Rectangle(-50, -50, 30, 20);
                    far.Bounds = new Rectangle(150, 150, 20, 20);
                    panel.Bounds = new Rectangle(0, 0, 100, 100);
                    panel.DragBy(-100, -100);
                    // A drag of (-100, -100) would move far from (150, 150) to (50, 50); it stops
                    // at (70, 70), the same result in both orders.
                    Assert.Equal(new Point(70, 70), far.Location);
                }
            }
        }

        [Fact]
        public void TextBoxClickShowsTheInputPanelAndLiftsTheBoxAboveIt()
        {
            InputPanel.Visible = false;
            var panel = new Panel();
            var box = new TextBox();
            var far = new Label { Text = "Far" };
            panel.Controls.Add(box);
            panel.Controls.Add(far);
            using (var form = Ui.Host(200, 200, panel))
            {
                // The form's bottom edge sits on the bottom of the visible desktop, so the panel,
                // once shown, would cover the lower part of the form.
                form.Location = new Point(0, InputPanel.Instance.VisibleDesktop.Bottom - 200);
                box.Bounds = new Rectangle(0, 150, 150, 30);
                far.Bounds = new Rectangle(0, 260, 100, 20);
                panel.Bounds = new Rectangle(0, 0, 200, 200);
                // Pumping 100 ms lets the host show the form before the click.
                Ui.Pump(100);
                Ui.Click(box, 10, 10);
                Assert.True(InputPanel.Visible);
                Assert.True(box.Top < 150);
                // After the lift, the box's top plus ScaleY(50) is within the desktop that the
                // panel leaves visible.
                Assert.True(box.PointToScreen(Point.Empty).Y + Utils.ScaleY(50) <= InputPanel.Instance.VisibleDesktop.Bottom);
            }
            // InputPanel.Visible is static, so the panel is hidden again for the tests that
            // follow.
            InputPanel.Visible = false;
        }

        [Fact]
        public void ListScrollsByKeysAndByDragWithMomentumAndRequestsData()
        {
            var list = new List();
            int page = 0;
            list.DataRequested += p => page = p;
            using (Ui.Host(200, 200, list))
            {
                list.Bounds = new Rectangle(0, 0, 200, 200);
                list.Load(10);
                list.Focus();
                foreach (var key in new[] { Keys.Down, Keys.Down, Keys.Right, Keys.Up })
                    Ui.Type(Ui.Arrows[key]);
                // Down, Down, Right, Up on ten rows ends with focus on index 8, and the view has
                // scrolled down.
                Assert.Equal(8, list.FocusedIndex);
                Assert.True(list.View.Y > 0);

                list.Load(20);
                list.DragBy(0, -100);
                Ui.Pump(1000);
                // The view ends between 150 and 300 after a drag of only 100, so momentum carries
                // the list further.
                Assert.InRange(list.View.Y, 150, 300);

                // Request(3) raises DataRequested with 3, which the handler stores in page.
                list.Request(3);
                Assert.Equal(3, page);
            }
        }

        [Fact]
        public void FramesRaiseTheirLifetimeEventsAndSwitch()
        {
            var one = new Page();
            var two = new Page();
            var box = new TextBox { Text = "typed" };
            one.Controls.Add(box);
            var log = new List<string>();
            one.Loaded += () => log.Add("loaded");
            one.Activated += () => log.Add("activated");
            one.Deactivated += () => log.Add("deactivated");
            one.Closed += () => log.Add("closed");
            using (var form = Ui.Host(100, 100, one, two))
            {
                one.Bounds = two.Bounds = new Rectangle(0, 0, 100, 100);
                one.Show();
                // Show raises Loaded and then Activated, in that order.
                Assert.Equal(new[] { "loaded", "activated" }, log);
                one.Text = "First";
                // The active frame's Text becomes the host form's title.
                Assert.Equal("First", form.Text);
                one.Reset();
                // Reset empties the TextBox child's text.
                Assert.Equal("", box.Text);

                InputPanel.Visible = true;
                // With the panel shown, the active frame's height becomes the visible desktop
                // height, while the inactive frame two stays at 100.
                Assert.Equal(InputPanel.Instance.VisibleDesktop.Height, one.Height);
                Assert.Equal(100, two.Height);

                one.SwitchTo(two);
                Assert.False(one.Visible || one.IsActive);
                Assert.True(two.Visible && two.IsActive);
                // SwitchTo hides and deactivates the source, and Deactivated is the last event it
                // logs.
                Assert.Equal("deactivated", log.Last());
                InputPanel.Visible = true;
                // Once it is the active frame, frame two is also resized to the visible desktop
                // height.
                Assert.Equal(InputPanel.Instance.VisibleDesktop.Height, two.Height);

                two.SwitchBackTo(one);
                Assert.False(two.Visible || two.IsActive);
                Assert.True(one.Visible);
                Assert.Equal("activated", log.Last());
                one.Dispose();
                // Disposing the frame raises Closed.
                Assert.Equal("closed", log.Last());
            }
        }
    }
}
