using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

#pragma warning disable 108, 114, 472

namespace Dallevia.MobileControls.Abstracts {
    public abstract class BaseControl : ContainerControl {

        #region Private fields

        bool _IsDisposed;                       // Holds whether this instance has been disposed
        bool _SupportsAnimation;                // Holds whether this control supports animation
        AnimationEfect _AnimationEfect;         // Holds the animation type
        bool _IsDragging;
        bool _IsDraggable;
        Bitmap _Background;

        bool _IsPainted;                        // Holds whether this instance is painted
        Bitmap _BackgroundBitmap;               // Holds a reference to the Background Bitmap object
        Bitmap _OffscreenBitmap;                // Holds a reference to the Offscreen Bitmap object
        Graphics _OffscreenGraphics;            // Holds a reference to the Offscreen Graphics object
        Size _PrevSize;
        Point _PrevPosition;
        bool _InRecursion;
        Padding _BackgroundPadding;
        Font _Font;                             // Holds the font given through the Font setter
        BaseControl _ParentControl;             // Holds the parent whose BackgroundChanged is handled

        int _FPS = 6;
        int _AnimationTime = 100;
        bool _CanGetFocus = true;
        Point _DragChangePoint = new Point();

        #endregion

        protected bool _LayoutSuspended;
        protected Point draggedValue;

        /// <summary>
        /// Gets or sets the animation efect for this instance.
        /// </summary>
        public AnimationEfect Efect {
            get { return _AnimationEfect; }
            set { _AnimationEfect = value; }
        }

        /// <summary>
        /// Gets the layout/appearance Bitmap representation
        /// </summary>
        virtual public Bitmap Layout {
            // Builds the offscreen image on demand, reusing it when nothing has changed since the
            // last paint.
            get {

                Repaint(true);

                return this.OffscreenBitmap;
            }
        }

        /// <summary>
        /// Gets the transparent layout/appearance Bitmap representation
        /// </summary>
        virtual public Bitmap TransparentLayout {
            get {
                return this.Layout;
            }
        }

        public virtual bool IsDraggable {

            get { return _IsDraggable; }
            set { _IsDraggable = value; }
        }

        public virtual bool IsDragging {

            get { return _IsDragging; }
            protected set { _IsDragging = value; }
        }

        public virtual Padding BackgroundPadding {

            get { return _BackgroundPadding; }
            set {

                if (_BackgroundPadding != value) {

                    _BackgroundPadding = value;

                    this.Invalidate();
                }
            }
        }

        public virtual bool Visible {

            get { return base.Visible; }
            set { base.Visible = value; }
        }

        public void BeginRecursion() {

            _InRecursion = true; 
        }

        public void EndRecursion() {

            _InRecursion = false;
        }

        public new void SuspendLayout() {

            _LayoutSuspended = true; 
            base.SuspendLayout(); 
        }

        public new void ResumeLayout() {

            this.ResumeLayout(false);
        }

        public new void ResumeLayout(bool performLayout) {
        
            _LayoutSuspended = false;
            base.ResumeLayout(performLayout);
        }

        public bool IsTransparent {

            // Transparency is marked by a special sentinel BackColor rather than a flag. Any other
            // color, even one set directly, counts as opaque.
            get { return this.BackColor == TRANSPARENT_COLOR; }
            set {

                if (value) {
                    this.BackColor = TRANSPARENT_COLOR;
                } else {
                    this.BackColor = Color.White;
                }
            }
        }

        protected bool IsPainted {

            get { return _IsPainted; }
            set { _IsPainted = value; }
        }

        #region Public Constants

        /// <summary>
        /// Sentinel used by IsTransparent. A control whose real BackColor matches this exact value
        /// is treated as transparent.
        /// </summary>
        public static Color TRANSPARENT_COLOR = Color.FromArgb(250, 250, 240);
        public static Color BACKGROUND_COLOR = Color.FromArgb(231, 231, 231);

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether this control can get focus.
        /// Default to <b>true</b>
        /// </summary>
        protected bool CanGetFocus {

            get { return _CanGetFocus; }
            set { _CanGetFocus = value; }
        }

        /// <summary>
        /// Indicates whether this instance has been disposed
        /// </summary>
        public bool IsDisposed {
            get { return _IsDisposed; }
            private set { _IsDisposed = value; }
        }

        /// <summary>
        /// Indicates whether this control supports animation
        /// </summary>
        protected bool SupportsAnimation {

            get { return _SupportsAnimation; }
            set { _SupportsAnimation = value; }
        }

        /// <summary>
        /// Bitmap representation of the background. It is used for transparency.
        /// </summary>
        public Bitmap BackgroundBitmap {

            get { return _BackgroundBitmap; }
            set {

                // Disposes the previous bitmap, so any object still holding it must not draw with
                // it afterward.
                Utils.DisposeObject(_BackgroundBitmap);
                _BackgroundBitmap = value;

                // The change is announced only for a real bitmap. Clearing to null repaints but
                // does not notify children.
                if (_BackgroundBitmap != null ) {
                    this.OnBackgroundChanged();
                }

                this.IsPainted = false;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The Bitmap representation of the offscreen buffer. It is used for rendering the control layout.
        /// </summary>
        protected Bitmap OffscreenBitmap {

            get { return _OffscreenBitmap; }
            // Replacing the bitmap disposes the old one and makes a new Graphics on it. Setting it
            // to null leaves the old Graphics in place, so ReleaseManagedResources clears the
            // Graphics first.
            private set {

                Utils.DisposeObject(_OffscreenBitmap);
                _OffscreenBitmap = value;

                // Create Offscreen Graphics
                if (_OffscreenBitmap != null) {
                    this.OffscreenGraphics = Graphics.FromImage(_OffscreenBitmap);
                }
            }
        }

        /// <summary>
        /// A Graphics object for rendering the control layout.
        /// </summary>
        protected Graphics OffscreenGraphics {

            get { return _OffscreenGraphics; }
            private set {

                if (_OffscreenGraphics != null) {
                    _OffscreenGraphics.Dispose();
                    _OffscreenGraphics = null;
                }

                _OffscreenGraphics = value;
            }
        }

        /// <summary>
        /// Indicated whether layout is suspended
        /// </summary>
        protected bool LayoutSuspended {

            // A zero width or height also counts as suspended, so no drawing runs before the
            // control has a real size.
            get { return _LayoutSuspended || this.Size.Height == 0 || this.Size.Width == 0 ? true : false; }
        }

        protected bool InRecursion {

            get { return _InRecursion; }
        }

        #endregion

        #region Constructors / Destructors

        /// <summary>
        /// Initialize an instance of BaseControl
        /// </summary>
        public BaseControl() {

            // Suspend layout until the control is properly initialized
            this.SuspendLayout();

            // A 1x1 buffer makes OffscreenBitmap and OffscreenGraphics non-null before the first
            // resize replaces them.
            this.OffscreenBitmap = Utils.CreateBitmap(1, 1);
            this.Size = new Size(0, 0);

            this.ForeColor = Color.Black;

            // Delegate to inherited classes so they can initialize its controls
            InitializeControls();

            // Resume layout once the control is properly initialized
            this.ResumeLayout();
        }

        ~BaseControl() {

            Dispose(false);
        }

        #endregion

        #region Public Methods

        public override Color BackColor {

            get { return base.BackColor; }
            set {

                if (base.BackColor != value) {

                    base.BackColor = value;
                }
            }
        }

        public new virtual int Top {
            get { return base.Top; }
        }

        public new virtual int Left {
            get { return base.Left; }
        }

        public new virtual int Width {
            get { return base.Width; }
        }

        public new virtual int Height {
            get { return base.Height; }
        }

        public new virtual Size Size {

            get { return base.Size; }
            set { 
                if( base.Size != value) {
                    base.Size = value; 
                }
            }
        }

        public new virtual Rectangle Bounds {
        
            get { return base.Bounds; }
            set {
            
                if( base.Bounds != value) {
                    
                    base.Bounds = value; 

                    // A change in position alone counts as a move. A change in size is left to
                    // OnResize.
                    if( this.Position != _PrevPosition && this.Size == _PrevSize) {
                        this.OnReposition();
                    }
                }
            }        
        }

        public new virtual Point Position {
        
            get { return new Point( this.Left, this.Top); }
            set {

                if (this.Position != value) {

                    base.Bounds = new Rectangle(value.X, value.Y, base.Width, base.Height);

                    this.OnReposition();
                }
            }
        }

        public override Font Font {

            get { return base.Font; }
            set {

                // Disposes only the font this setter was given before, never the shared default
                // font or a font inherited from the parent.
                Font previous = _Font;
                _Font = value;
                base.Font = value; 
                if (previous != value) Utils.DisposeObject(previous);
            }
        }

        public new virtual void Invalidate() {

            this.IsPainted = false;

            base.Invalidate();
        }

        /// <summary>
        /// This Event Handler is responsible for rendering the background.
        /// </summary>
        /// <param name="e"></param>
        protected sealed override void OnPaintBackground(PaintEventArgs e) {

            // construction of the layout must be in the OnPaint method 
            // as Paint Background may not be called all the time 
        }

        /// <summary>
        /// This Event Handler is responsible for rendering the control layout.
        /// </summary>
        /// <param name="e"></param>
        protected sealed override void OnPaint(PaintEventArgs e) {

            // A control losing focus while its window is destroyed is still refreshed, after its
            // buffers are released.
            if (this.IsDisposed) return;

            if (this.IsTransparent) {

                e.Graphics.DrawImage( this.Layout, this.ClientRectangle,
                    new Rectangle(0, 0, this.OffscreenBitmap.Width, this.OffscreenBitmap.Height), GraphicsUnit.Pixel);
            }
            else {
                // A buffer made stale by Invalidate is rebuilt first, as Layout does for a
                // transparent control.
                if (!this.IsPainted) this.Repaint(true);
                e.Graphics.DrawImage(this.OffscreenBitmap, this.ClientRectangle,
                    new Rectangle(0, 0, this.OffscreenBitmap.Width, this.OffscreenBitmap.Height), GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Creates a buffer at the new size and reloads the background. It repaints at once only
        /// when the control has a parent.
        /// </summary>
        protected virtual void OnResize() {

            // Offscreen construction
            this.OffscreenBitmap = Utils.CreateBitmap(this.Size.Width, this.Size.Height);
            this.IsPainted = false;

            // Background
            if (this.IsTransparent) {
                this.ReloadBackground(true);
            }
            else {
                this.ReloadBackground();
            }

            if (this.Parent != null) {

                this.Repaint();
                this.Refresh();
            }
        }

        protected virtual void OnReposition() {

            // _PrevPosition is updated only when the reposition goes ahead, so skipped moves are
            // noticed on a later call.
            if (this.LayoutSuspended || _PrevPosition == this.Position || this.IsDisposed) return;

            this.IsPainted = false;

            // Background
            if (this.IsTransparent) {
                this.ReloadBackground(true);
            }
            else {
                this.ReloadBackground();
            }

            if (this.Parent != null) {

                this.Repaint();
                this.Refresh();
            }

            _PrevPosition = this.Position;
        }


        /// <summary>
        /// Does nothing while suspended, disposed, or when the size is unchanged since the last
        /// handled resize. _PrevSize is updated only after the rebuild.
        /// </summary>
        protected sealed override void OnResize( EventArgs e ) {

            base.OnResize(e);

            if (this.LayoutSuspended || _PrevSize == this.Size || this.IsDisposed) return;

            // Construct new background
            this.ReloadBackground();

            this.OnResize();

            _PrevSize = this.Size;
        }

        protected override void OnMouseDown(MouseEventArgs e) {

            if (this.IsDisposed) return;

            // Controls that cannot take focus pass mouse input up to a BaseControl parent, in its
            // coordinates, so that parent handles the drag instead.
            if (this.CanGetFocus) {

                base.OnMouseDown(e);

                // A one-pixel rectangle at the touch point, so focus is taken only when the press
                // lands inside the client area.
                Rectangle rect = new Rectangle(e.X, e.Y, 1, 1);

                if (rect.IntersectsWith(this.ClientRectangle)) {

                    this.Focus();
                }
            }
            else {

                BaseControl p = this.Parent as BaseControl;

                if (p != null) {
                    p.OnMouseDown(new MouseEventArgs(e.Button, e.Clicks, e.X + this.Left, e.Y + this.Top, e.Delta));
                }
                else {
                    base.OnMouseDown(e);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e) {

            if (this.IsDisposed) return;

            if (this.CanGetFocus) {

                base.OnMouseMove(e);

                // The first left-button move on a draggable control starts the drag. The start
                // point is the drag origin.
                if (!this.IsDragging && this.IsDraggable && e.Button == MouseButtons.Left) {

                    _DragChangePoint = new Point(e.X, e.Y);

                    this.IsDragging = true;

                    this.OnDragStart(new MouseEventArgs(MouseButtons.Left, 0,
                        _DragChangePoint.X, _DragChangePoint.Y, 0));
                }

                if (this.IsDragging) {

                    // Sends the change since the last move rather than the absolute position. A
                    // move from (10,10) to (25,14) reports (15,4).
                    _DragChangePoint.X = e.X - _DragChangePoint.X;
                    _DragChangePoint.Y = e.Y - _DragChangePoint.Y;

                    this.OnDragMove(new MouseEventArgs(MouseButtons.Left, 0,
                        _DragChangePoint.X, _DragChangePoint.Y, 0));

                    _DragChangePoint.X = e.X;
                    _DragChangePoint.Y = e.Y;
                }

            }
            else {

                BaseControl p = this.Parent as BaseControl;

                if (p != null) {
                    p.OnMouseMove(new MouseEventArgs(e.Button, e.Clicks, e.X + this.Left, e.Y + this.Top, e.Delta));
                }
                else {
                    base.OnMouseMove(e);
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e) {

            if (this.IsDisposed) return;

            if (this.CanGetFocus) {

                base.OnMouseUp(e);

                if (this.IsDragging) {

                    // OnDragEnd gets the release point in absolute coordinates, not as a change.
                    _DragChangePoint = new Point(e.X, e.Y);

                    this.OnDragEnd(new MouseEventArgs(MouseButtons.Left, 0,
                        _DragChangePoint.X, _DragChangePoint.Y, 0));

                    this.IsDragging = false;
                }

            }
            else {

                BaseControl p = this.Parent as BaseControl;

                if (p != null) {
                    p.OnMouseUp(new MouseEventArgs(e.Button, e.Clicks, e.X + this.Left, e.Y + this.Top, e.Delta));
                }
                else {
                    base.OnMouseUp(e);
                }
            }
        }

        protected override void OnGotFocus(EventArgs e) {

            // Tells the ScrollableControl parent which text box has focus.
            if (this.Parent is ScrollableControl && this is TextBox) {

                (this.Parent as ScrollableControl).FocusedTextBox = (this as TextBox);
            }
           
            base.OnGotFocus(e);
        }

        /// <summary>
        /// The arrow keys are input, as the device's d-pad keys are, so they reach OnKeyDown.
        /// </summary>
        protected override bool IsInputKey(Keys keyData) {

            if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right) {
                return true;
            }

            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// This method provides the proper place in which to free managed resources.
        /// </summary>
        protected virtual void ReleaseManagedResources() {

            // Dispose Parent's Event
            if (this.Parent is BaseControl) {

                (this.Parent as BaseControl).BackgroundChanged -= new EventHandler(Parent_BackgroundChanged);
            }

            // Release Controls: each child leaves the collection as it is disposed, so a copy is walked
            foreach (Control item in new System.Collections.ArrayList(this.Controls)) {
                item.Dispose();
            }

            // The Graphics is cleared before its bitmap so the Graphics never outlives the image
            // it draws on.
            this.OffscreenGraphics = null;
            this.OffscreenBitmap = null;
            this.BackgroundBitmap = null;
            this.Background = null;

            this.BackgroundChanged = null;
        }// end ReleaseManagedResources

        /// <summary>
        /// This method provides the proper place in which to free unmanaged resources.
        /// </summary>
        protected virtual void ReleaseUnmanagedResources() {
        }

        /// <summary>
        /// This method performs the required resource disposition procedures
        /// </summary>
        /// <param name="disposing"></param>
        protected sealed override void Dispose(bool disposing) {

            // Guards against disposing twice. The finalizer passes false, so managed bitmaps are
            // released only through an explicit Dispose.
            if (!IsDisposed) {

                if (disposing) {

                    // Free managed resources
                    this.ReleaseManagedResources();
                }

                // Free unmanaged resources
                this.ReleaseUnmanagedResources();
                
                this.IsDisposed = true;
                base.Dispose(disposing);
            }
        }// end Dispose

        /// <summary>
        /// Forces a refresh of the layout.
        /// </summary>
        protected virtual void Repaint() {

            if (this.LayoutSuspended || this.IsDisposed) return;

            this.OnDrawBackground(this.OffscreenGraphics);
            this.OnDrawControl(this.OffscreenGraphics);

            this.IsPainted = true;
        }

        /// <summary>
        /// Forces a refresh of the layout.
        /// </summary>
        protected virtual void Repaint(bool UseCache ) {

            if (this.LayoutSuspended || this.IsDisposed) return;

            // Skips redrawing when the buffer is already valid. Invalidate and the size and
            // background setters clear IsPainted.
            if (UseCache && this.IsPainted) return;

            this.Repaint();
        }

        /// <summary>
        /// Function gives chance to children to initialize controls.
        /// Think of constructor for WinForm.
        /// </summary>
        protected virtual void InitializeControls() {
        }

        protected virtual void PositionControls() {
        }

        /// <summary>
        /// Paints the background of the document on the memory buffer if any.
        /// </summary>
        /// <param name="g"></param>
        protected virtual void OnDrawBackground(Graphics g) {

            // Renders background image if any.
            g.DrawImage(this.BackgroundBitmap, this.ClientRectangle,
                new Rectangle(0, 0, this.BackgroundBitmap.Width, this.BackgroundBitmap.Height), GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Draws the control layout
        /// </summary>
        /// <param name="g"></param>
        protected virtual void OnDrawControl(Graphics g) {
        }

        #region Drag'N'Drop Methods

        protected virtual void OnDragStart(MouseEventArgs e) {
        }

        protected virtual void OnDragMove(MouseEventArgs e) {
        }

        protected virtual void OnDragBeforeEnd(MouseEventArgs e) {
        }

        protected virtual void OnDragEnd(MouseEventArgs e) {
        }

        #endregion

        #endregion

        #region Public Properties

        public Point CursorPosition {

            get {

                Point point = new Point();
                Utils.Native.GetCursorPos(ref point);

                return this.PointToClient(point);
            }
        }// end CursorPosition

        /// <summary>
        /// Plays a full drag by code: press, moves, release. A control that is not draggable passes
        /// each step to its BaseControl children.
        /// </summary>
        public void DragBy(int X, int Y) {

            this.DragStart();
            this.DragMove(X, Y);
            this.DragEnd();
        }

        public void DragStart() {

            if (this.IsDisposed) return;

            if (this.IsDraggable) {                

                // draggedValue is Point.Empty only when no drag is in progress, so a second
                // DragStart during a drag does nothing.
                if (draggedValue == Point.Empty) {

                    this.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0,0));
                    this.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                }

            }
            else {
                foreach (BaseControl item in this.Controls) {
                    if (item != null) {
                        item.DragStart();
                    }
                }
            }
        }

        public void DragMove(int X, int Y) {

            if (this.IsDisposed) return;

            if (this.IsDraggable) {

                // The first move after a start eases in through 10%, 30% and 70% of the distance.
                // For X = 100 that is 10, 30 and 70, then the full 100 below.
                if (draggedValue == Point.Empty) {

                    #region Reduce Drag Amplitude

                    draggedValue =
                        new Point((int)Math.Round(X * 0.1),
                        (int)Math.Round(Y * 0.1));

                    this.OnMouseMove(
                        new MouseEventArgs(MouseButtons.Left, 1,
                        draggedValue.X, draggedValue.Y, 0));

                    draggedValue = new Point(
                        (int)Math.Round(X * 0.3),
                        (int)Math.Round(Y * 0.3));

                    this.OnMouseMove(
                        new MouseEventArgs(MouseButtons.Left, 1,
                        draggedValue.X, draggedValue.Y, 0));

                    draggedValue =
                        new Point((int)Math.Round(X * 0.7),
                        (int)Math.Round(Y * 0.7));

                    this.OnMouseMove(
                        new MouseEventArgs(MouseButtons.Left, 1,
                        draggedValue.X, draggedValue.Y, 0));

                    draggedValue = Point.Empty;

                    #endregion
                }

                // Adds to the running total. Later calls move further from the origin; for
                // example, DragMove(100,0) then DragMove(50,0) ends at 150.
                draggedValue =
                    new Point(draggedValue.X + X,
                    draggedValue.Y + Y);

                this.OnMouseMove(
                    new MouseEventArgs(MouseButtons.Left, 1,
                    draggedValue.X, draggedValue.Y, 0));

            }
            else {
                foreach (BaseControl item in this.Controls) {
                    if (item != null) {
                        item.DragMove(X, Y);
                    }
                }
            }
        }

        public void DragEnd() {

            if (this.IsDisposed) return;

            if (this.IsDraggable) {

                // Ends the drag at the last position reached. If no move happened, it calls
                // OnDragEnd directly at (0,0) without a mouse-up, and the drag is over too.
                if (draggedValue != Point.Empty) {

                    this.OnMouseUp(
                        new MouseEventArgs(MouseButtons.Left,
                        1, draggedValue.X, draggedValue.Y, 0));

                    draggedValue = Point.Empty;
                
                }
                else {

                    this.OnDragEnd(new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
                    this.IsDragging = false;
                }

            }
            else {
                foreach (BaseControl item in this.Controls) {
                    if (item != null) {
                        item.DragEnd();
                    }
                }
            }
        }

        
        public void DoKeyUp(KeyEventArgs e) {

            this.OnKeyUp(e);
        }

        public void DoKeyDown(KeyEventArgs e) {

            this.OnKeyDown(e);
        }

        #endregion

        #region Background

        public event EventHandler BackgroundChanged;

        /// <summary>
        /// Raises the event on the control's UI thread: through Invoke, which blocks until the
        /// handlers have run, when called from another thread, and directly otherwise.
        /// </summary>
        protected virtual void OnBackgroundChanged() {

            if (this.BackgroundChanged != null) {
                if (this.InvokeRequired) this.Invoke(this.BackgroundChanged);
                else this.BackgroundChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only transparent controls depend on the parent's pixels. Opaque ones ignore the change.
        /// </summary>
        protected virtual void OnParentBackgroundChanged() {

            if (this.IsTransparent) {
                this.ReloadBackground(true);
            }

        }

        /// <summary>
        /// Subscribes to a BaseControl parent's background changes so a transparent child can keep
        /// copying its pixels. A change of parent or ReleaseManagedResources removes the handler
        /// again.
        /// </summary>
        protected override void OnParentChanged(EventArgs e) {

            if (_ParentControl != null) _ParentControl.BackgroundChanged -= new EventHandler(Parent_BackgroundChanged);
            _ParentControl = this.Parent as BaseControl;

            if (this.Parent is BaseControl) {

                (this.Parent as BaseControl).BackgroundChanged += new EventHandler(Parent_BackgroundChanged);

                if (this.IsTransparent) {
                    this.ReloadBackground(true);
                }

            }

            base.OnParentChanged(e);
        }


        void Parent_BackgroundChanged(object sender, EventArgs e) {

            this.OnParentBackgroundChanged();
        }


        /// <summary>
        /// Rebuilds BackgroundBitmap at the control's size. It first clears to BackColor, then
        /// draws either the Background image inside BackgroundPadding, or, when transparent, the
        /// matching part of the parent's BackgroundBitmap.
        /// </summary>
        protected virtual void ReloadBackground(bool ForceReload) {

            // With no client area there is nothing to draw, and a zero-sized bitmap cannot be
            // made.
            if (this.ClientSize == Size.Empty) return;

            // Without ForceReload, an existing bitmap of the right size is kept. Transparent
            // controls force a reload because the parent's pixels may have changed even though the
            // size did not.
            if (!ForceReload && this.BackgroundBitmap != null && this.Size == this.BackgroundBitmap.Size) return;

            Bitmap backbuffer = null;

            try {

                backbuffer = Utils.CreateBitmap(this.Size.Width, this.Size.Height);
                using (Graphics g = Graphics.FromImage(backbuffer)) {

                    g.Clear(this.BackColor);

                    Padding padding = this.BackgroundPadding;

                    if (this.Background != null) {

                        // Each reload loads a fresh bitmap from Background and disposes it here,
                        // so the Background object itself stays owned by this control.
                        using (Bitmap backgroundImage = Utils.LoadBitmap(this.Background)) {

                            Rectangle source = new Rectangle(0, 0, backgroundImage.Width, backgroundImage.Height);
                            // The image fills the area inside the padding on all four sides.
                            Rectangle destination = new Rectangle(padding.Left, padding.Top,
                                this.Width - padding.Horizontal,
                                this.Height - padding.Vertical);

                            g.DrawImage(backgroundImage, destination, source, GraphicsUnit.Pixel);

                        }//end using

                    }
                    else if (this.IsTransparent) {

                        BaseControl parent = this.Parent as BaseControl;

                        if (parent != null) {

                            Bitmap parentBackgroundImage = parent.BackgroundBitmap;

                            // Reads the part of the parent's background under this control,
                            // shifted by this control's own padding.
                            Rectangle source = new Rectangle(this.Left + padding.Left,
                                    this.Top + padding.Top,
                                    this.Width - padding.Right,
                                    this.Height - padding.Bottom);

                            Rectangle destination = new Rectangle(padding.Left, padding.Top,
                                    this.Width - padding.Right,
                                    this.Height - padding.Bottom);

                            g.DrawImage(parentBackgroundImage, destination, source, GraphicsUnit.Pixel);

                        }//end parent not null

                    }//end if------------

                }// end using Graphics

            }// end try block
            catch (Exception) {

                // Exceptions are swallowed so painting never fails. The finally block still
                // installs whatever buffer was made, possibly partly drawn or null.
                Debug.WriteLine("EXCEPTION on ReloadBackground");

            }// end catch

            finally {

                // The BackgroundBitmap setter disposes the old bitmap, raises BackgroundChanged,
                // and invalidates. This is how transparent children learn to reload in turn.
                this.BackgroundBitmap = backbuffer;
            }

        }//end ReloadBackground.

        #endregion

        #region Animation

        /// <summary>
        /// Plays the transition picked by Efect, but only when the subclass has set
        /// SupportsAnimation. Nulls are checked only after that gate, so a control without
        /// animation accepts null images silently.
        /// </summary>
        protected virtual void Animate(Bitmap Source, Bitmap Destination, params object[] Params) {

            if (!this.SupportsAnimation) return;

            if (Source == null) throw new ArgumentNullException("Source");
            if (Destination == null) throw new ArgumentNullException("Destination");

            // The frames are drawn straight into the buffer, so it counts as painted while they
            // play and OnPaint shows each one instead of rebuilding the layout over it.
            bool painted = this.IsPainted;
            this.IsPainted = true;

            switch (this.Efect) {

                case AnimationEfect.Slide: {

                        // Slide takes an optional (bool forward, Rectangle area) pair. Any other
                        // count of Params falls back to a forward slide over the whole source.
                        if (Params.Length == 2) {

                            this.SlideEfect(Source, Destination, (bool)Params[0], (Rectangle)Params[1]);
                        }
                        else {

                            this.SlideEfect(Source, Destination, true, new Rectangle(0, 0, Source.Width, Source.Height));
                        }

                        break;

                    }

                case AnimationEfect.ShrinkStretch: {

                        this.ShrinkStretchEfect(Source, Destination);
                        break;

                    }

                case AnimationEfect.HideShow: {

                        this.HideShowEfect(Source, Destination);
                        break;

                    }

                case AnimationEfect.None:
                default: {

                        this.NoneEfect(Destination);
                        break;

                    }

            }// end switch

            this.IsPainted = painted;
        }

        #region Slide Efect

        /// <summary>
        /// Slides between two images by drawing them side by side on a buffer twice the source
        /// width, then moving a viewport across it. Forward puts Source on the left and Destination
        /// on the right; backward swaps them.
        /// </summary>
        protected void SlideEfect(Bitmap Source, Bitmap Destination, bool Forward, Rectangle Rect) {

            if (Source == null || Destination == null) return;

            int FPS = this._FPS;
            int AnimationTime = this._AnimationTime;

            using (Bitmap backbuffer = Utils.CreateBitmap(Source.Width * 2, Source.Height)) {

                using (Graphics g = Graphics.FromImage(backbuffer)) {

                    if (Forward) {

                        g.DrawImage(Source, Rect.Left, Rect.Top, Rect, GraphicsUnit.Pixel);
                        g.DrawImage(Destination, Rect.Right, Rect.Top, Rect, GraphicsUnit.Pixel);
                    }
                    else {

                        g.DrawImage(Destination, Rect.Left, Rect.Top, Rect, GraphicsUnit.Pixel);
                        g.DrawImage(Source, Rect.Right, Rect.Top, Rect, GraphicsUnit.Pixel);
                    }
                }

                // Plays FPS frames spread over AnimationTime milliseconds. With the defaults of 6
                // and 100, each frame sleeps 100 / 6 = 16 ms, so the whole slide blocks the
                // calling thread for about 96 ms.
                for (int i = 1; i <= FPS; i++) {

                    // Multiplies before dividing, so the last frame reaches the full width: a
                    // 100-pixel source at 6 frames steps 16, 33, ... 100.
                    int rectWidth = Source.Width * i / FPS;

                    // Going backward, the viewport starts from the control's width and moves left
                    // toward the start of the buffer.
                    if (!Forward) rectWidth = this.Width - rectWidth;

                    Rectangle rectTemp = new Rectangle(rectWidth, Rect.Y, Rect.Width, Rect.Height);

                    this.OffscreenGraphics.DrawImage(backbuffer, 0, 0, rectTemp, GraphicsUnit.Pixel);

                    this.Refresh();

                    System.Threading.Thread.Sleep(AnimationTime / FPS);
                }
            }
        }// end SlideEffect

        #endregion

        #region ShrinkStrecthEfect

        /// <summary>
        /// Plays two halves, each with half the frames and half the time. The first half narrows
        /// Source about the center, and the second widens Destination from zero to full width. With
        /// the defaults, frames last 50 / 3 = 16 ms.
        /// </summary>
        protected void ShrinkStretchEfect(Bitmap Source, Bitmap Destination) {

            if (Source == null || Destination == null) return;

            // If _FPS drops below 2, this becomes 0 and the divisions by FPS below throw
            // DivideByZeroException.
            int FPS = this._FPS / 2;
            int AnimationTime = this._AnimationTime / 2;

            using (Bitmap backbuffer = Utils.CreateBitmap(Source.Width * 2, Source.Height)) {

                using (Graphics g = Graphics.FromImage(backbuffer)) {

                    g.DrawImage(Source, 0, 0);

                    Rectangle rect = new Rectangle(0, 0, Source.Width, Source.Height);

                    // Counts down from FPS - 1, so the shrinking image never draws at full width.
                    // With 3 frames on a 240-pixel control, the widths are 160, 80 and 0.
                    for (int i = FPS - 1; i >= 0; i--) {

                        int rectWidth = this.Width / FPS * i;
                        // Keeps the scaled image centered. A width of 80 on a 240-pixel control
                        // gives a left edge of 80.
                        int rectLeft = (this.Width - rectWidth) / 2;

                        Rectangle rectTemp = new Rectangle(rectLeft, 0, rectWidth, Source.Height);

                        this.OffscreenGraphics.Clear(Color.Black);
                        this.OffscreenGraphics.DrawImage(backbuffer, rectTemp, rect, GraphicsUnit.Pixel);

                        this.Refresh();

                        System.Threading.Thread.Sleep(AnimationTime / FPS);

                    }// end for 0

                    // Draws over the same buffer area as Source, so the second loop shows only
                    // Destination.
                    g.DrawImage(Destination, 0, 0);

                    rect = new Rectangle(0, 0, Destination.Width, Destination.Height);

                    // Grows from width 0 up to the full width, so the last frame shows the whole
                    // destination.
                    for (int i = 0; i <= FPS; i++) {

                        int rectWidth = this.Width * i / FPS;
                        int rectLeft = (this.Width - rectWidth) / 2;

                        Rectangle rectTemp = new Rectangle(rectLeft, 0, rectWidth, Destination.Height);

                        this.OffscreenGraphics.Clear(Color.Black);
                        this.OffscreenGraphics.DrawImage(backbuffer, rectTemp, rect, GraphicsUnit.Pixel);

                        this.Refresh();

                        System.Threading.Thread.Sleep(AnimationTime / FPS);

                    }// end for 1

                }// end use backbuffer graph B
            }// end use backbuffer graph A

        }// end ShrinkStretchEffect

        #endregion

        #region HideShowEfect

        protected void HideShowEfect(Bitmap Source, Bitmap Destination) {

            this.NoneEfect(Destination);

        }// end HideShowEffect

        #endregion

        #region NoneEfect

        protected void NoneEfect(Bitmap Destination) {

            // No transition: the destination shows at once.
            this.OffscreenGraphics.DrawImage(Destination, 0, 0);
            this.Refresh();

        }// end NoneEfect

        #endregion

        #endregion

        protected void ReloadBackground() {
            this.ReloadBackground(false);
        }

        public virtual Bitmap Background {

            get { return this._Background; }
            set {

                // The control owns its Background and disposes the previous one, so callers must
                // not reuse a bitmap after replacing it.
                Utils.DisposeObject(this._Background);

                this._Background = value;

                // Setting an image turns transparency off by switching BackColor to white.
                // Clearing it turns transparency back on with TRANSPARENT_COLOR.
                this.IsTransparent = (this._Background == null);
            }
        }
    }
}
