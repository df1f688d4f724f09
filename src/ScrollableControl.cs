/*
 * ScrollableControl lets a control whose children reach past its client area be scrolled by
 * dragging. SetControlAreaBounds grows _ControlsArea to cover every child plus a small margin, and
 * marks the control draggable when that area exceeds the client rectangle; _VisibleArea is the
 * window onto it. CaptureScreen renders the control and its children into ControlsBitmap. During a
 * drag the children are hidden and Repaint(true) copies the _VisibleArea part of that cache
 * instead. When the drag ends, the accumulated offset is applied to the children's positions and
 * the cache is captured again, with TRANSPARENT_COLOR pixels keyed out whenever layers are
 * combined.
 */
#region Using Directives

using System;
using System.Drawing;

using Dallevia.MobileControls.Abstracts;

#endregion

namespace Dallevia.MobileControls {
	public abstract class ScrollableControl : BaseControl {
		#region Protected Member Variables

		/// <summary>
		/// Virtual area covering the client rectangle and every child, with a margin on an
		/// overflowing axis. It is rebuilt only by SetControlAreaBounds.
		/// </summary>
		protected Rectangle _ControlsArea;
		/// <summary>
		/// Window onto _ControlsArea whose origin moves during a drag; its origin also offsets
		/// where children are drawn in the cache.
		/// </summary>
		protected Rectangle _VisibleArea;

		/// <summary>
		/// Last absolute visible-area position already applied to the children; it is reset to
		/// empty together with the areas.
		/// </summary>
		protected Point _ScrollChange;
		/// <summary>
		/// Latest movement of the visible area. An empty value makes ShowCapturedScreen and
		/// MoveControls return early.
		/// </summary>
		protected Point _VisibleAreaChange;

		#endregion //Protected Member Variables

		#region Private Member Variables

		private Bitmap _ControlsBitmap;
		private Graphics _ControlsGraphics;
		private TextBox _FocusedTextBox;

		#endregion //Private Member Variables

		#region Constructors

		public ScrollableControl()
			: base() {
		}

		#endregion //Constructors

		#region public/protected properties

		protected Bitmap ControlsBitmap {
			get { return this._ControlsBitmap; }
			set {
				// The previous cache bitmap is disposed before it is replaced, so assigning null
				// releases it.
				Utils.DisposeObject(this._ControlsBitmap);
				this._ControlsBitmap = value;
			}
		}

		protected Graphics ControlsGraphics {
			get { return this._ControlsGraphics; }
			set {
				if(this._ControlsGraphics != null) {
					this._ControlsGraphics.Dispose();
					this._ControlsGraphics = null;
				}
				this._ControlsGraphics = value;
			}
		}

		#endregion

		#region Base Overrides

		/// <summary>
		/// The cached path needs a bitmap made by CaptureScreen; without one a full Repaint is
		/// done.
		/// </summary>
		protected override void Repaint(bool UseCache) {
			if(this.LayoutSuspended) {
				//The repaint is suspended at the moment
				return;
			}

			if(UseCache && this.ControlsBitmap != null) {
				// Background and the control itself are drawn fresh, then the cached children
				// layer is copied over them from the _VisibleArea offset. For example, a visible Y
				// of 210 shows the cache starting at row 210.
				OnDrawBackground(this.OffscreenGraphics);

				OnDrawControl(this.OffscreenGraphics);

				System.Drawing.Imaging.ImageAttributes imgAttrs = new System.Drawing.Imaging.ImageAttributes();
				imgAttrs.SetColorKey(Abstracts.BaseControl.TRANSPARENT_COLOR, Abstracts.BaseControl.TRANSPARENT_COLOR);

				this.OffscreenGraphics.DrawImage(this.ControlsBitmap,
					this.ClientRectangle,
					this._VisibleArea.X,
					this._VisibleArea.Y,
					this._VisibleArea.Width,
					this._VisibleArea.Height,
					GraphicsUnit.Pixel,
					imgAttrs);
				imgAttrs.Dispose();
			} else {
				Repaint();
			}
		}

		protected override void Repaint() {
			if(this.LayoutSuspended) {
				//The repaint is suspended at the moment
				return;
			}

			base.Repaint();

			// Children and scroll bars are drawn only outside recursion, on top of what the base
			// repaint produced.
			if(!this.InRecursion) {
				OnDrawChildControls(this.OffscreenGraphics);
				OnDrawScrollBars(this.OffscreenGraphics);
			}
		}

		public override Size Size {
			get { return base.Size; }
			set {
				if(base.Size != value) {
					base.Size = value;
					SetControlAreaBounds();
				}
			}
		}

		protected virtual void OnDrawChildControls(Graphics g) {
			Rectangle controlRect;
			System.Drawing.Imaging.ImageAttributes imgAttrs;

			foreach(BaseControl ctrl in this.Controls) {
				if(ctrl != null && ctrl.Visible) {
					controlRect = ctrl.Bounds;
					// Each child is placed at its bounds shifted by the visible area origin,
					// matching the placement used by UpdateControlsBitmap.
					controlRect.X += this._VisibleArea.X;
					controlRect.Y += this._VisibleArea.Y;

					imgAttrs = new System.Drawing.Imaging.ImageAttributes();
					imgAttrs.SetColorKey(Abstracts.BaseControl.TRANSPARENT_COLOR, Abstracts.BaseControl.TRANSPARENT_COLOR);

					g.DrawImage(ctrl.TransparentLayout,
						controlRect,
						0,
						0,
						controlRect.Width,
						controlRect.Height,
						GraphicsUnit.Pixel,
						imgAttrs);
					imgAttrs.Dispose();
				}
			}
		}

		protected virtual void OnDrawScrollBars(Graphics g) { }

		protected override void OnResize() {
			// This recomputes the areas and, for transparent controls, forces a new capture even
			// when the control is not draggable.
			Invalidate(true);

			base.OnResize();
		}

		protected virtual void ToggleControlsVisibility(bool Visible) {
			foreach(BaseControl ctrl in this.Controls) {
				if(ctrl != null) ctrl.Visible = Visible;
			}
		}

		protected override void ReleaseManagedResources() {
			this.ControlsBitmap = null;
			this.ControlsGraphics = null;

			base.ReleaseManagedResources();
		}

		public override void Invalidate() {
			Invalidate(false);
		}

		public virtual void Invalidate(bool ResetControlsArea) {
			// Clearing IsPainted makes the next CaptureScreen redraw the cache even when its size
			// is unchanged.
			this.IsPainted = false;

			if(ResetControlsArea) {
				SetControlAreaBounds();
				CaptureScreen(this.IsTransparent);
			}

			base.Invalidate();
		}

		#endregion

		#region Public Methods

		public void UpdateControlsBitmap(BaseControl ChildControl) {
			// Only draggable controls redraw a single child into the cache, drawn over its old
			// place without clearing. The following Invalidate also marks the whole cache for a
			// redraw on the next capture.
			if(!(ChildControl == null) && IsDraggable) {
				Rectangle destRect = ChildControl.Bounds;
				destRect.X += this._VisibleArea.X;
				destRect.Y += this._VisibleArea.Y;

				this.ControlsGraphics.DrawImage(ChildControl.TransparentLayout, destRect, ChildControl.ClientRectangle, GraphicsUnit.Pixel);

				Invalidate();
			}
		}

		#endregion

		#region Protected Methods

		protected virtual void HideControls() {
			ToggleControlsVisibility(false);
		}

		protected virtual void ShowControls() {
			this.Visible = true;

			ToggleControlsVisibility(true);
		}

		protected override void OnDragStart(System.Windows.Forms.MouseEventArgs e) {
			// The cached view is painted, if an offset is pending, before the children are hidden
			// and dragging begins.
			ShowCapturedScreen();
			HideControls();

			base.OnDragStart(e);
		}

		protected override void OnDragMove(System.Windows.Forms.MouseEventArgs e) {
			base.OnDragMove(e);

			// The arguments are treated as drag deltas. They are negated, clamped to the controls
			// area and added to the visible area, and the cache is then redrawn at the new offset.
			SetVisibleAreaPosition(e.X, e.Y);
			ShowCapturedScreen();
		}

		protected override void OnDragEnd(System.Windows.Forms.MouseEventArgs e) {
			base.OnDragEnd(e);

			// Order matters here: the offset since the last drag is computed first, the children
			// are moved by it and shown, and only then is the cache rebuilt from their new places
			// and displayed.
			SetVisibleAreaPositionChange(this._VisibleArea.X, this._VisibleArea.Y);
			MoveControls();
			ShowControls();
			CaptureScreen();
			ShowCapturedScreen();

			// A text box recorded in FocusedTextBox gets focus back after the children have moved.
			if(FocusedTextBox != null) {
				FocusedTextBox.Focus();
			}
		}

		protected void CaptureScreen() {
			CaptureScreen(false);
		}

		protected virtual void CaptureScreen(bool ForceCapture) {
			// Non-draggable controls are captured only when forced, as Invalidate(true) does for
			// transparent ones.
			if(!this.IsDraggable && !ForceCapture) {
				return;
			}


			bool RecreatedCache = false;

			// The cache is rebuilt when it is missing or its size no longer matches _ControlsArea.
			// Its Graphics is recreated with it, and the setters dispose the old objects.
			if(this.ControlsBitmap == null) {
				this.ControlsBitmap = Utils.CreateBitmap(this._ControlsArea.Width,
					this._ControlsArea.Height);

				RecreatedCache = true;
			} else if(this.ControlsBitmap.Size != this._ControlsArea.Size) {
				this.ControlsBitmap = Utils.CreateBitmap(this._ControlsArea.Width,
					this._ControlsArea.Height);

				RecreatedCache = true;
			}

			if(RecreatedCache) {
				this.ControlsGraphics = Graphics.FromImage(this.ControlsBitmap);
			}

			// A new cache, or one marked unpainted by Invalidate, is cleared to the transparent
			// key and redrawn with the control and its visible children.
			if(RecreatedCache || !this.IsPainted) {
				this.ControlsGraphics.Clear(Abstracts.BaseControl.TRANSPARENT_COLOR);

				OnDrawControl(this.ControlsGraphics);

				OnDrawChildControls(this.ControlsGraphics);

				this.IsPainted = true;
			}
		}

		protected virtual void ShowCapturedScreen() {
			//Some optimization
			if(this._VisibleAreaChange == Point.Empty) {
				return;
			}

			// Repaint(true) falls back to a full repaint when there is no cache; Refresh then
			// pushes the result to the screen.
			Repaint(true);

			this.Refresh();
		}

		private void MoveControls() {
			//Some optimization
			if(this._VisibleAreaChange == Point.Empty) {
				return;
			}

			// Every child moves opposite to the visible area change, e.g. a change of (0, 210)
			// moves a child at Top 250 to Top 40.
			foreach(BaseControl ctrl in this.Controls) {
				ctrl.Position = new Point(ctrl.Left - this._VisibleAreaChange.X,
					ctrl.Top - this._VisibleAreaChange.Y);
			}
		}

		protected void SetVisibleAreaPositionChange(int absoluteX, int absoluteY) {
			// The change is the difference from the last recorded absolute position. For example,
			// moving from (0, 0) to (0, 210) gives a change of (0, 210), and (0, 210) is then
			// recorded.
			this._ScrollChange.X = absoluteX - this._ScrollChange.X;
			this._ScrollChange.Y = absoluteY - this._ScrollChange.Y;

			this._VisibleAreaChange = this._ScrollChange;

			this._ScrollChange.X = absoluteX;
			this._ScrollChange.Y = absoluteY;
		}

		protected void SetVisibleAreaPosition(int deltaX, int deltaY) {
			this._VisibleAreaChange.X = -deltaX;
			this._VisibleAreaChange.Y = -deltaY;

			// Each clamp keeps the moved visible area inside _ControlsArea. With visible rows 0 to
			// 300 inside controls rows -20 to 510, the Y change is limited to the range -20 to
			// 210, so a requested 300 becomes 210.
			if(this._VisibleAreaChange.Y > this._ControlsArea.Bottom - this._VisibleArea.Bottom) {
				this._VisibleAreaChange.Y = this._ControlsArea.Bottom - this._VisibleArea.Bottom;
			}

			if(this._VisibleAreaChange.Y < this._ControlsArea.Top - this._VisibleArea.Top) {
				this._VisibleAreaChange.Y = this._ControlsArea.Top - this._VisibleArea.Top;
			}

			if(this._VisibleAreaChange.X > this._ControlsArea.Right - this._VisibleArea.Right) {
				this._VisibleAreaChange.X = this._ControlsArea.Right - this._VisibleArea.Right;
			}

			if(this._VisibleAreaChange.X < this._ControlsArea.Left - this._VisibleArea.Left) {
				this._VisibleAreaChange.X = this._ControlsArea.Left - this._VisibleArea.Left;
			}

			this._VisibleArea.X += this._VisibleAreaChange.X;
			this._VisibleArea.Y += this._VisibleAreaChange.Y;
		}

		protected virtual void SetControlAreaBounds() {
			// Both areas start as the client rectangle and the recorded scroll position is
			// cleared, so current child positions count as unscrolled.
			this._ControlsArea = this.ClientRectangle;
			this._VisibleArea = this.ClientRectangle;

			this._ScrollChange = Point.Empty;

			//Determine the controls area - the virtual desktop in which
			//the parent will scroll
			foreach(System.Windows.Forms.Control ctrl in this.Controls) {
				if(ctrl.Top < 0 || ctrl.Bottom > Height || ctrl.Left < 0 || ctrl.Right > Width) {
					// Moving the top or left edge out keeps the bottom and right edges where they are.
					if(ctrl.Top < 0) {
						// The height grows by the overhang before Y moves up, which keeps the
						// bottom edge in place. With client height 300, a child at Top -20 gives Y
						// -20 and height 320, and a child with Bottom 500 then stretches the
						// height to 520.
						this._ControlsArea.Height += Math.Max(0, this._ControlsArea.Y - ctrl.Top);
						this._ControlsArea.Y = Math.Min(this._ControlsArea.Y,
							ctrl.Top);
					}
					if(ctrl.Bottom > Height) {
						this._ControlsArea.Height = Math.Max(this._ControlsArea.Height,
							ctrl.Bottom - this._ControlsArea.Y);
					}
					if(ctrl.Left < 0) {
						this._ControlsArea.Width += Math.Max(0, this._ControlsArea.X - ctrl.Left);
						this._ControlsArea.X = Math.Min(this._ControlsArea.Left,
							ctrl.Left);
					}
					if(ctrl.Right > Width) {
						this._ControlsArea.Width = Math.Max(this._ControlsArea.Width, ctrl.Right - this._ControlsArea.X);
					}
				}
			}

			//Add a little blank space to the controls area
			if(this._ControlsArea.Height > this._VisibleArea.Height) {
				// The margin is added only on an overflowing axis, e.g. 520 becomes 530 at a scale
				// of 1.
				this._ControlsArea.Height += Utils.ScaleY(10);
			}

			if(this._ControlsArea.Width > this._VisibleArea.Width) {
				this._ControlsArea.Width += Utils.ScaleX(10);
			}

			// The control is draggable exactly when the controls area, margin included, reaches
			// beyond any client edge.
			this.IsDraggable = (this._ControlsArea.Left < this.ClientRectangle.Left ||
				this._ControlsArea.Right > this.ClientRectangle.Right ||
				this._ControlsArea.Top < this.ClientRectangle.Top ||
				this._ControlsArea.Bottom > this.ClientRectangle.Bottom);
		}

		protected BaseControl FocusedChildControl {
			get {
				// Returns the first focused child that is not disposed, or null; every child is
				// cast to BaseControl.
				foreach(BaseControl ctrl in this.Controls) {
					if(ctrl != null && !ctrl.IsDisposed && ctrl.Focused) {
						return ctrl;
					}
				}
				return null;
			}
		}

		internal TextBox FocusedTextBox {
			get { return this._FocusedTextBox; }
			set { this._FocusedTextBox = value; }
		}

		protected override System.Windows.Forms.Control.ControlCollection CreateControlsInstance() {
			return new CustomControlCollection(this);
		}

		#endregion

	}
}
