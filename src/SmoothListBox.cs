/*
 * Abstract base for a scrolling list of SmoothListItem rows. All rows are painted into an
 * offscreen bitmap as tall as the content, and each repaint copies the _VisibleArea window out of
 * it. Subclasses fill _Items and override DrawItem. CaptureScreen draws the background, the
 * control and every item once per IsPainted cycle, and Repaint(true) copies the visible part.
 * Arrow keys move the focused index and drag the window to keep it in view. A mouse up near the
 * mouse down point focuses the item under it and raises ItemClicked. The end of a drag starts a
 * background thread that coasts the window in shrinking steps.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;

namespace Dallevia.MobileControls
{
    public abstract class SmoothListBox : ScrollableControl
    {
        #region Constants

        protected const int SPACING = 2;

        #endregion Constants

        #region Events

        public event DataRequestedEventHandler DataRequested;
        public event SmoothListBoxItemEventHandler ItemClicked;

        #endregion Events

        #region Fields

        /// <summary>
        /// Holds the coasting thread started by the most recent drag end.
        /// </summary>
        private Thread _ScrollThread;

        /// <summary>
        /// -1 means no item is focused; CaptureScreen moves focus to item 0 on a full redraw when
        /// items exist.
        /// </summary>
        protected int _FocusedItem = -1;
        /// <summary>
        /// Entries are typed object, but ItemsHeight and OnMouseUp cast each one to SmoothListItem
        /// in foreach loops, so every entry must be a SmoothListItem there.
        /// </summary>
        protected List<object> _Items = new List<object>();

        /// <summary>
        /// Tap box of 15x15 scaled pixels anchored at the mouse-down point; cleared once a tap is
        /// handled.
        /// </summary>
        private Rectangle _MouseDownClick;

        private int _CurrentPage = 1;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Negative pages clamp to 0, so setting -3 stores 0.
        /// </summary>
        protected int CurrentPage
        {
            get { return _CurrentPage; }
            set
            {
                if (value < 0)
                    _CurrentPage = 0;
                else
                    _CurrentPage = value;
            }
        }

        /// <summary>
        /// Recomputed on each read by summing every item's Height. The SmoothListItem constructor
        /// uses it as the new item's Top, which stacks rows in the order they are created.
        /// </summary>
        public int ItemsHeight
        {
            get
            {
                int Height = 0;
                foreach (SmoothListItem li in _Items)
                    Height += li.Height;

                return Height;
            }
        }

        #endregion Properties

        #region Initializaton

        protected SmoothListBox()
            : base()
        {
            this.BackColor = Abstracts.BaseControl.BACKGROUND_COLOR;
        }

        /// <summary>
        /// Returns 0 for an index outside the list or for an entry that is not a SmoothListItem, so
        /// callers treat height 0 as "no item".
        /// </summary>
        protected int ItemHeight(int ItemIndex)
        {
            // Any index outside the list, such as -1 for no focused item, has no height.
            if ((ItemIndex < 0) || (ItemIndex >= _Items.Count) || !(_Items[ItemIndex] is SmoothListItem))
                return 0;

            return (_Items[ItemIndex] as SmoothListItem).Height;
        }

        /// <summary>
        /// Returns 0 for an invalid index, the same value as the first row's top, so callers check
        /// the index separately.
        /// </summary>
        protected int ItemTop(int ItemIndex)
        {
            if ((ItemIndex < 0) || (ItemIndex >= _Items.Count) || !(_Items[ItemIndex] is SmoothListItem))
                return 0;

            return (_Items[ItemIndex] as SmoothListItem).Top;
        }

        /// <summary>
        /// An item counts as visible only when it overlaps the visible area shrunk by 0.7 of its
        /// height at both top and bottom. At a scale of one, a 50-high item with the area at Y=100,
        /// H=300 tests against 135..365; an item at top 60 spans 60..106 and is not visible.
        /// </summary>
        protected bool IsItemVisible(int ItemIndex)
        {
            if (ItemIndex < 0)
                return false;

            var ItemHeight = this.ItemHeight(ItemIndex);
            if (ItemHeight > 0)
            {
                var ItemTop = this.ItemTop(ItemIndex);

                var ItemRect = new Rectangle();
                ItemRect.X = 0;
                ItemRect.Y = ItemTop;
                ItemRect.Width = this.Width - Utils.ScaleX(1);
                ItemRect.Height = ItemHeight - Utils.ScaleY(4);

                var VisibleArea = _VisibleArea;
                VisibleArea.Y += (int)Math.Round(ItemHeight * 0.7);
                VisibleArea.Height -= (int)Math.Round(ItemHeight * 1.4);

                return VisibleArea.IntersectsWith(ItemRect);
            }
            else
                return false;
        }

        #endregion Initializaton

        #region Pattern methods

        /// <summary>
        /// Handlers run through Invoke on the control's thread, with a wait cursor shown while they
        /// run.
        /// </summary>
        protected virtual void OnItemClicked(object item)
        {
            if (ItemClicked != null)
            {
                Cursor.Current = Cursors.WaitCursor;
                this.Invoke(ItemClicked, item);
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Unlike ItemClicked, handlers are called directly on the calling thread, with the
        /// requested page number.
        /// </summary>
        protected virtual void OnDataRequested(int Page)
        {
            if (DataRequested != null)
            {
                Cursor.Current = Cursors.WaitCursor;
                DataRequested(Page);
                Cursor.Current = Cursors.Default;
            }
        }

        protected virtual void DrawItem(object item)
        { }

        /// <summary>
        /// Clears focus to -1 and marks the bitmap unpainted, so the next CaptureScreen redraws
        /// every layer and focuses item 0 again.
        /// </summary>
        public virtual void Load(object Data)
        {
            _FocusedItem = -1;
            this.IsPainted = false;
        }

        #endregion Pattern methods

        #region Overridden

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Measured for the focus before the key. The Left and Right branches re-measure for
            // the new index, but Up and Down keep these values, so the scroll offset below is
            // based on the previously focused item.
            var ItemHeight = this.ItemHeight(_FocusedItem);
            var ItemTop = this.ItemTop(_FocusedItem);

            if (e.KeyData == Keys.Return)
            {
                // Return with no valid focus does nothing.
                if ((_FocusedItem < 0) || (_FocusedItem >= _Items.Count))
                    return;

                // An off-screen item is first dragged into view by the distance between the
                // visible area's top and the item's top; with the area at 400 and the item at 250
                // that is 150.
                if (!IsItemVisible(_FocusedItem))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    DragBy(0, _VisibleArea.Y - ItemTop);
                }

                OnItemClicked(_Items[_FocusedItem]);
                Cursor.Current = Cursors.Default;
                return;
            }
            else if (e.KeyData == Keys.Left)
            {
                if (_Items.Count == 0)
                    return;

                var ItemIndex = _FocusedItem;
                // Left jumps to the first item and Right to the last; both the old and the new
                // item are redrawn so the focus mark moves.
                _FocusedItem = 0;
                ItemHeight = this.ItemHeight(_FocusedItem);
                ItemTop = this.ItemTop(_FocusedItem);
                // With no item focused yet ItemIndex is -1 and there is no old item to draw.
                if (ItemIndex >= 0) DrawItem(_Items[ItemIndex]);
                DrawItem(_Items[_FocusedItem]);
            }
            else if (e.KeyData == Keys.Right)
            {
                if (_Items.Count == 0)
                    return;

                var ItemIndex = _FocusedItem;
                _FocusedItem = _Items.Count - 1;
                ItemHeight = this.ItemHeight(_FocusedItem);
                ItemTop = this.ItemTop(_FocusedItem);
                if (ItemIndex >= 0) DrawItem(_Items[ItemIndex]);
                DrawItem(_Items[_FocusedItem]);
            }
            else if (e.KeyData == Keys.Up)
            {
                // Up on item 0, or with nothing focused, changes nothing.
                if (_FocusedItem > 0)
                {
                    _FocusedItem--;
                    DrawItem(_Items[_FocusedItem]);
                    DrawItem(_Items[_FocusedItem + 1]);
                }
            }
            else if (e.KeyData == Keys.Down)
            {
                // Down with nothing focused moves to item 0, and the guard below then skips
                // drawing index -1.
                if (_Items.Count > (_FocusedItem + 1))
                {
                    _FocusedItem++;
                    if (_FocusedItem > 0) DrawItem(_Items[_FocusedItem - 1]);
                    DrawItem(_Items[_FocusedItem]);
                }
            }

            // After an arrow key, an item that is not visible is dragged into view. For Up, the
            // visible bottom is aligned with the bottom of the measured item. For the other keys,
            // the visible top is aligned with its top. When the item is already visible, the
            // cached bitmap is simply re-shown so the focus redraw appears.
            if ((e.KeyData == Keys.Up) || (e.KeyData == Keys.Down) || (e.KeyData == Keys.Left) || (e.KeyData == Keys.Right))
            {
                if (!this.IsItemVisible(_FocusedItem))
                {
                    int offset = ((e.KeyData == Keys.Up) ? _VisibleArea.Bottom - (ItemTop + ItemHeight)
                       : _VisibleArea.Top - ItemTop);
                    DragBy(0, offset);
                }
                else
                    ShowCapturedScreen();
            }
            else
                base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Clearing _VisibleAreaChange first means a ScrollThreadProc run afterwards finds zero
            // change and returns without coasting after key scrolling.
            if ((e.KeyData == Keys.Up) || (e.KeyData == Keys.Down))
            {
                _VisibleAreaChange = Point.Empty;
                this.DragEnd();
            }
            else
                base.OnKeyUp(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Box of 15 scaled pixels down and right of the press; OnMouseUp compares its own box
            // against it.
            _MouseDownClick = new Rectangle(e.X, e.Y,
                    Utils.ScaleX(15), Utils.ScaleY(15));

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            var ClickRect = new Rectangle(e.X, e.Y, Utils.ScaleX(15), Utils.ScaleY(15));

            // A tap needs the two boxes to overlap, which means less than 15 scaled pixels of
            // movement on each axis: a press at (10,10) and a release at (20,22) overlap, but a
            // release at (30,10) does not.
            if (_MouseDownClick.IntersectsWith(ClickRect))
            {
                _MouseDownClick = Rectangle.Empty;

                // Moves the box from screen coordinates into bitmap coordinates by adding the
                // window's offset.
                ClickRect.Y += _VisibleArea.Y;

                var index = 0;
                // The first row that overlaps wins. Because the box reaches 15 pixels below the
                // pointer, a tap just above a row boundary picks the upper row.
                foreach (SmoothListItem item in _Items)
                {
                    var ItemRect = new Rectangle(0, item.Top, this.Width, item.Height);

                    if (ClickRect.IntersectsWith(ItemRect))
                    {
                        // Tapping the row that already has focus skips the redraw but still raises
                        // ItemClicked.
                        if (index != _FocusedItem)
                        {
                            var LastFocusedIndex = _FocusedItem;
                            _FocusedItem = index;
                            // When nothing was focused LastFocusedIndex is -1 and there is no
                            // old item to draw.
                            if (LastFocusedIndex >= 0) DrawItem(_Items[LastFocusedIndex]);
                            DrawItem(_Items[_FocusedItem]);
                            ShowCapturedScreen();
                        }

                        OnItemClicked(_Items[_FocusedItem]);

                        break;
                    }

                    index++;
                }
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Shows the list by copying from the cached bitmap instead of drawing every item again.
        /// </summary>
        protected override void ShowCapturedScreen()
        {
            this.Repaint(true);
            this.Refresh();
        }

        #endregion Overridden

        #region Protected methods

        protected override void InitializeControls()
        {
            base.InitializeControls();
        }

        /// <summary>
        /// With the cache, copies only the _VisibleArea part of ControlsBitmap to the top-left of
        /// the offscreen surface; without a cached bitmap it falls back to a full Repaint.
        /// </summary>
        protected override void Repaint(bool UseCache)
        {
            if (this.LayoutSuspended)
                return;

            if (UseCache && (this.ControlsBitmap != null))
            {
                this.OffscreenGraphics.DrawImage(this.ControlsBitmap, 0, 0,
                    _VisibleArea, GraphicsUnit.Pixel);
            }
            else
                this.Repaint();
        }

        /// <summary>
        /// The content area spans the client width and is at least the client height, growing to
        /// the total item height; the window goes back to the top. A client 300 high with 450 of
        /// items is draggable, and with 200 of items the area stays at 300 and is not.
        /// </summary>
        protected override void SetControlAreaBounds()
        {
            _ControlsArea = this.ClientRectangle;
            _VisibleArea = this.ClientRectangle;
            _ScrollChange.X = _ScrollChange.Y = 0;

            _ControlsArea.Height = Math.Max(this.ClientRectangle.Height, this.ItemsHeight);

            this.IsDraggable = !((_ControlsArea.Left >= this.ClientRectangle.Left)
                                 && (_ControlsArea.Right <= this.ClientRectangle.Right)
                                 && (_ControlsArea.Top >= this.ClientRectangle.Top)
                                 && (_ControlsArea.Bottom <= this.ClientRectangle.Bottom));
        }

        protected override void OnDragStart(MouseEventArgs e)
        { }

        /// <summary>
        /// Each drag move positions the window, copies it out, and then sleeps 100 ms on the
        /// calling thread, which limits how often moves are drawn.
        /// </summary>
        protected override void OnDragMove(MouseEventArgs e)
        {
            this.SetVisibleAreaPosition(e.X, e.Y);

            this.ShowCapturedScreen();

            Thread.Sleep(100);
        }

        protected override void OnDragEnd(MouseEventArgs e)
        {
            // A new thread is started on every drag end.
            _ScrollThread = new Thread(new ThreadStart(this.ScrollThreadProc));
            _ScrollThread.Start();
        }

        protected override void OnDrawBackground(Graphics g)
        {
            g.Clear(this.BackColor);
        }

        /// <summary>
        /// An empty list shows a centred message instead of rows.
        /// </summary>
        protected override void OnDrawChildControls(Graphics g)
        {
            if (_Items.Count == 0)
                using (SolidBrush InfoBrush = new SolidBrush(this.ForeColor))
                {
                    using (StringFormat sf = new StringFormat())
                    {
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Center;

                        g.DrawString("No items found.", this.Font, InfoBrush,
                                                    this.ClientRectangle, sf);
                    }
                }

            foreach (object item in _Items)
                this.DrawItem(item);
        }

        /// <summary>
        /// Returns unless the list is draggable or the capture is forced. The bitmap and its
        /// Graphics are recreated when the bitmap is missing or its size differs from
        /// _ControlsArea. All layers are redrawn only for a new bitmap or when IsPainted was
        /// cleared.
        /// </summary>
        protected override void CaptureScreen(bool ForceCapture)
        {
            if (!IsDraggable && !ForceCapture)
                return;

            var NewResources = false;

            if (this.ControlsBitmap == null)
            {
                this.ControlsBitmap = Utils.CreateBitmap(_ControlsArea.Width,
                    _ControlsArea.Height);
                NewResources = true;
            }
            else if (this.ControlsBitmap.Size != _ControlsArea.Size)
            {
                this.ControlsBitmap = Utils.CreateBitmap(_ControlsArea.Width,
                    _ControlsArea.Height);
                NewResources = true;
            }

            if (NewResources)
                this.ControlsGraphics = Graphics.FromImage(ControlsBitmap);

            if (NewResources || !this.IsPainted)
            {
                if ((_Items.Count > 0) && (_FocusedItem == -1))
                    _FocusedItem = 0;

                this.OnDrawBackground(this.ControlsGraphics);
                this.OnDrawControl(this.ControlsGraphics);
                this.OnDrawChildControls(this.ControlsGraphics);

                this.IsPainted = true;
            }
        }

        /// <summary>
        /// Detaches both events and empties the list before the base releases its resources.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            this.ItemClicked = null;
            this.DataRequested = null;

            _Items.Clear();

            base.ReleaseManagedResources();
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Coasts using the negated last change: each of at most 20 steps multiplies it by 0.8 with
        /// truncation, moves the window, and shows it through Invoke on the UI thread. A change of
        /// 50 goes 40, 32, 25, 20, 16, 12, 9, 7, 5, 4, 3, 2, 1 and then 0. Pressing the left button
        /// again stops the loop, and each step waits 25 ms.
        /// </summary>
        private void ScrollThreadProc()
        {
            try
            {
                var Change = -_VisibleAreaChange.Y;
                if (Math.Abs(Change) == 0)
                    return;

                for (var i = 0; i < 20; i++)
                {
                    Change = (int)(Change * 0.8);

                    this.SetVisibleAreaPosition(0, Change);
                    this.Invoke(new CustomEventHandler(ShowCapturedScreen));

                    if (MouseButtons.Left == Control.MouseButtons)
                        break;

                    Thread.Sleep(25);
                }
            }
            catch { } // Global catch for any exceptions
            finally
            {
                // IsDragging is cleared however the loop ends, including on an exception.
                this.IsDragging = false;
            }
        }

        #endregion Private methods
    }
}
