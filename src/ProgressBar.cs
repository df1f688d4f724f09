/*
 * ProgressBar reuses Label's text drawing to show a percentage centred over a bar. It draws a
 * silver border, then a dark-gray fill whose width is Progress percent of the control width, then
 * the text on top. Setting Progress rebuilds the text, and that repaints immediately.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

using Dallevia.MobileControls.Abstracts;

#endregion

namespace Dallevia.MobileControls {
	public class ProgressBar : Label {
		#region Member Variables

		private float _Progress;

		#endregion //Member Variables

		#region Constructors

		public ProgressBar()
			: base() {
			CanGetFocus = false;
			IsTransparent = false;
			BackColor = System.Drawing.Color.White;
			Format.Alignment = StringAlignment.Center;
			Format.LineAlignment = StringAlignment.Center;
		}

		#endregion //Constructors

		#region Member Properties

		public float Progress {
			get { return this._Progress; }
			set {
				// Visibility is updated on every set, so a value of zero or below hides the bar.
				// The text is rebuilt only on change, and the format rounds, e.g. 42.6 becomes "43
				// %".
				Visible = (value > 0F);
				if(_Progress != value) {
					this._Progress = value;
					Text = string.Format("{0:0} %", _Progress);
				}
			}
		}

		public override string Text {
			get { return base.Text; }
			set {
				if(base.Text != value) {
					base.Text = value;

					Repaint();
					Refresh();
				}
			}
		}

		#endregion //Member Properties

		#region Base Overrides

		protected override void OnDrawControl(Graphics g) {
			using(Pen pen = new Pen(Color.Silver)) {
				g.DrawRectangle(pen, new Rectangle(0, 0, Width - 1, Height - 1));
			}
			// With Width 200 and Progress 25 the fill is 50 pixels, drawn 48 wide inside the
			// one-pixel border.
			int filled = (int)(Width * Progress / 100F);
			using(SolidBrush brush = new SolidBrush(Color.DarkGray)) {
				g.FillRectangle(brush, new Rectangle(1, 1, filled - 2, Height - 2));
			}
			base.OnDrawControl(g);
		}

		#endregion //Base Overrides
	}
}
