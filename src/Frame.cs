/*
 * Frame is an abstract page built on ScrollableControl, and FrameStartupInfo pairs a frame type
 * with an array of parameters and a settable Restored flag. A frame reports its life through four
 * parameterless events. Show raises Loaded and then Activated. Changes to IsActive and SwitchTo
 * raise Activated or Deactivated. Releasing managed resources raises Closed before the handlers
 * are dropped. Switching captures both frames as bitmaps and animates between them before the real
 * visibility changes, and an active frame matches its height to the visible desktop whenever the
 * input panel is toggled.
 */
#region Using Directives

using System;
using System.Drawing;

using Dallevia.MobileControls.Abstracts;

#endregion

namespace Dallevia.MobileControls {
	public class FrameStartupInfo {
		#region Member Variables

		private Type _Type;
		private object[] _Params;
		private bool _Restored;

		#endregion //Member Variables

		#region Member Properties

		public Type Type {
			get { return this._Type; }
		}

		public object[] Params {
			get { return this._Params; }
		}

		public bool Restored {
			get { return this._Restored; }
			set { this._Restored = value; }
		}

		#endregion //Member Properties

		#region Constructors

		private FrameStartupInfo() {
			this._Type = null;
			this._Params = null;
		}

		/// <summary>
		/// Params is a params array, so passing no extra arguments gives an empty array; an
		/// explicit null argument leaves Params null.
		/// </summary>
		public FrameStartupInfo(Type FrameType, params object[] Params)
			: this() {
			this._Type = FrameType;
			this._Params = Params;
		}

		#endregion //Constructors	
	}

	public abstract class Frame : ScrollableControl {
		#region Events

		public event CustomEventHandler Loaded;
		public event CustomEventHandler Activated;
		public event CustomEventHandler Deactivated;
		public event CustomEventHandler Closed;

		#endregion

		#region Public Member Variables

		private FrameStartupInfo _StartupInfo;

		private bool _IsActive; //is Frame active
		#endregion //Public Member Variables

		#region Public Properties

		public abstract bool HasBackButton { get; }

		public FrameStartupInfo StartupInfo {
			get { return this._StartupInfo; }
			protected set { this._StartupInfo = value; }
		}

		#endregion

		#region Constructors

		public Frame()
			: base() {
			this.SupportsAnimation = true;
			this.Efect = AnimationEfect.Slide;

		}

		#endregion

		#region Properties

		public bool IsActive {
			get { return this._IsActive; }
			set {
				// Handlers run only when the value really changes, so setting true on an active
				// frame raises nothing. The On methods also write the field themselves, which
				// keeps it in step when Show calls them directly.
				if(this._IsActive != value) {
					this._IsActive = value;

					if(this._IsActive) {
						OnActivated();
					} else {
						OnDeactivated();
					}
				}
			}
		}

		public override string Text {
			get { return base.Text; }
			set {
				base.Text = value;
				// When the frame sits directly on a form, the form's caption follows the frame's
				// text.
				if(Parent is System.Windows.Forms.Form) {
					Parent.Text = value;
				}
			}
		}

		#endregion

		#region Base Overrides

		protected override void InitializeControls() {
			// This subscription is paired with the removal in ReleaseManagedResources. Removing
			// with a new delegate instance works because delegates compare equal by target and
			// method.
			InputPanel.Instance.EnabledChanged += new EventHandler(SIP_EnabledChanged);

			base.InitializeControls();			
		}

		protected override void ReleaseManagedResources() {
			// Closed is raised first, while subscribers are still attached. The event fields are
			// then cleared, so the frame no longer holds their handlers.
			OnClosed();

			InputPanel.Instance.EnabledChanged -= new EventHandler(SIP_EnabledChanged);
			this.Loaded = null;
			this.Activated = null;
			this.Deactivated = null;
			this.Closed = null;

			base.ReleaseManagedResources();
		}

		#endregion

		#region Public Methods

		public virtual void SwitchTo(Frame Destination) {
			// Forward is true here and false in SwitchBackTo; both use this frame's client
			// rectangle as the animation area.
			SwitchTo(Destination, true, this.ClientRectangle);
		}

		public virtual void SwitchBackTo(Frame Destination) {
			SwitchTo(Destination, false, this.ClientRectangle);
		}

		public new void Show() {
			base.Show();
			// Parent must be set, since it is brought to the front with no null check; Loaded
			// always comes before Activated.
			Parent.BringToFront();

			OnLoaded();
			OnActivated();
		}

		public void Reset() {
			//Clear all text boxes
			foreach(BaseControl ctrl in Controls) {
				if(ctrl is TextBox) {
					ctrl.Text = string.Empty;
				}
			}
		}
		#endregion

		#region Protected Methods

		protected virtual void OnActivated() {
			this._IsActive = true;

			// The input panel is hidden whenever a frame gains or loses activity.
			InputPanel.Visible = false;           

			if(Activated != null) {
				Activated();
			}
		}

		protected virtual void OnDeactivated() {
			this._IsActive = false;

			InputPanel.Visible = false;

			if(Deactivated != null) {
				Deactivated();
			}
		}

		protected virtual void OnClosed() {
			if(Closed != null) {
				Closed();
			}
		}


		protected virtual void OnLoaded(){
			if(Loaded != null){
				Loaded();
			}
		}

		/// <summary>
		/// Snapshots the current frame before hiding its children, shows and sizes the destination,
		/// animates between the two images, and only then swaps visibility, so no blank frame
		/// appears; the destination is then the active frame.
		/// </summary>
		protected void SwitchTo(Frame Destination, bool Forward, Rectangle Rect) {
			// The source is deactivated before any drawing or visibility change, so its
			// Deactivated handlers run first.
			OnDeactivated();

			this.BringToFront();	// the current Frame will be hidden shortly
			// Layout is read before HideControls, so the snapshot still contains the children.
			Bitmap SourceFrame = Layout;
			HideControls();

			Destination.ShowControls();
			// Matching sizes makes the destination's Layout the same size as the source snapshot
			// handed to Animate.
			Destination.Size = this.Size;

			Animate(SourceFrame, Destination.Layout, Forward, Rect);

			Destination.BringToFront(); //the destination panel will be shown
			this.Visible = false;
			// The IsActive setter raises Activated on the destination, unless it was already
			// marked active.
			Destination.IsActive = true;
		}

		#endregion

		#region Event Handlers

		private void SIP_EnabledChanged(object sender, System.EventArgs e) {
			if(!IsActive) {
				return; //Inactive frame doesn't get any lifetime events really, so let it sleep
			}
			// Only the height follows the input panel and the width is kept. The Size setter
			// recomputes the scroll area only when the size actually changes.
			Size = new Size(Width, InputPanel.Instance.VisibleDesktop.Height);
		}

		#endregion //Event Handlers
	}
}
