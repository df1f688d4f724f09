using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static Dallevia.MobileControls.Tests.ControlsTests;

namespace Dallevia.MobileControls.Tests
{
    /// <summary>A caller's frame: shows what it last drew.</summary>
    class Page : Frame
    {
        public override bool HasBackButton { get { return false; } }
        public Bitmap Shown { get { return OffscreenBitmap; } }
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

        public List<object> Items { get { return _Items; } }
        public int Focused { get { return _FocusedItem; } }
        public Rectangle View { get { return _VisibleArea; } }

        public override void Load(object Data)
        {
            base.Load(Data);
            _Items.Clear();
            for (int i = 0; i < (Data == null ? 0 : (int)Data); i++)
                _Items.Add(new Row(this));
            Invalidate(true);
        }

        protected override void DrawItem(object item)
        {
            var row = (SmoothListItem)item;
            var g = ControlsGraphics ?? OffscreenGraphics;
            using (var brush = new SolidBrush(_Items.IndexOf(item) == _FocusedItem ? Color.Navy : Color.White))
                g.FillRectangle(brush, 0, row.Top - (ControlsGraphics == null ? _VisibleArea.Y : 0), Width, row.Height - 2);
        }

        public void Request(int page) { OnDataRequested(page); }
    }

    public class ContainersTests
    {
        [Fact]
        public void InputPanelVisibilityRaisesEnabledChangedAndShrinksTheDesktop()
        {
            InputPanel.Visible = false;
            var full = InputPanel.Instance.VisibleDesktop;
            int raised = 0;
            EventHandler count = (s, e) => raised++;
            InputPanel.Instance.EnabledChanged += count;
            try
            {
                InputPanel.Visible = true;
                InputPanel.Visible = true;
                Assert.Equal(1, raised);
                Assert.Equal(full.Height - Utils.ScaleY(80), InputPanel.Instance.VisibleDesktop.Height);
                InputPanel.Visible = false;
                Assert.Equal(2, raised);
                Assert.Equal(full, InputPanel.Instance.VisibleDesktop);
            }
            finally
            {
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
                Ui.Click(list, 50, 70);
                Assert.Equal(1, list.Focused);
                Assert.Same(list.Items[1], clicked);

                Func<Keys, int> press = key => { list.DoKeyDown(new KeyEventArgs(key)); list.DoKeyUp(new KeyEventArgs(key)); return list.Focused; };
                foreach (var key in new[] { Keys.Down, Keys.Up, Keys.Left, Keys.Right, Keys.Return })
                {
                    list.Load(3);
                    press(key);
                }
                Assert.Equal(-1, list.Focused);
                list.Load(3);
                Assert.Equal(2, press(Keys.Right));
                Assert.Equal(0, press(Keys.Left));
                list.Load(3);
                Assert.Equal(0, press(Keys.Down));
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
                list.Load(null);
                list.Refresh();
                Assert.Contains(Pixels(list.Layout), c => Color.FromArgb(c).R < 100);
            }
        }

        [Fact]
        public void TransitionsEndOnTheWholeDestination()
        {
            var one = new Page { BackColor = Color.Red };
            var two = new Page { BackColor = Color.Blue };
            using (Ui.Host(100, 100, one, two))
            {
                one.Bounds = new Rectangle(0, 0, 100, 100);
                one.Show();
                foreach (var efect in new[] { AnimationEfect.Slide, AnimationEfect.ShrinkStretch, AnimationEfect.HideShow, AnimationEfect.None })
                {
                    one.Efect = two.Efect = efect;
                    one.SwitchTo(two);
                    Assert.Equal(Pixels(two.Layout), Pixels(one.Shown));
                    two.SwitchBackTo(one);
                    Assert.Equal(Pixels(one.Layout), Pixels(two.Shown));
                }
            }
        }
    }
}
