#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;

using Dallevia.MobileControls.Abstracts;

#endregion

namespace Dallevia.MobileControls {
	/// <summary>
	/// Summary description for Label.
	/// </summary>
	public class Label : BaseControl {
		#region Private Member Variables

		/// <summary>
		/// Text is indented by a scaled margin from the left edge.
		/// </summary>
		private int _TextOffset = Utils.ScaleX(5);
		private StringFormat _Format;
		private Color _ShadowColor;
		private string _HtmlText;

		#endregion

		#region Public Properties

		public StringFormat Format {
			get { return this._Format; }
			private set {
				if(this._Format != null) {
					this._Format.Dispose();
					this._Format = null;
				}
				this._Format = value;
			}
		}

		public int TextOffset {
			get { return this._TextOffset; }
			set { this._TextOffset = value; }
		}

		public Color ShadowColor {
			get { return this._ShadowColor; }
			set { this._ShadowColor = value; }
		}

		#endregion

		#region Constructors

		public Label()
			: base() {
			this.CanGetFocus = false;
			this.IsTransparent = true;

			this._ShadowColor = Color.Transparent;

			this.Format = new StringFormat();
			this.Format.Alignment = StringAlignment.Near;
			this.Format.LineAlignment = StringAlignment.Center;
		}

		#endregion

		#region Base Overrides

		/// <summary>
		/// Always redraws onto a cleared transparent key background and then marks the control
		/// unpainted, so the next normal repaint is not skipped.
		/// </summary>
		public override Bitmap TransparentLayout {
			get {
				OffscreenGraphics.Clear(Abstracts.BaseControl.TRANSPARENT_COLOR);
				OnDrawControl(OffscreenGraphics);
				IsPainted = false;
				return OffscreenBitmap;
			}
		}

		public override string Text {
			get { return base.Text; }
			set {
				//This is going to be controversial, but I think it is the best 
				//solution since a user could decide to invoke SwitchTo right now, 
				//and on the other side it doesn't make sense to paint while the text
				//"refreshes" (go blank and then filled properly, since I think that
				//the user wants to change the Label's text, and don't need to see the state
				//when the text is empty, this is why I call Invalidate() - it will be
				//repainted soon (when the user calls it), so our text will have the
				//correct value in no time
				base.Text = value;
				Invalidate();
			}
		}

		public virtual string HtmlText {
			get { return this._HtmlText; }
			set {
				// Stripping runs only when the markup changed.
				if(this._HtmlText != value) {
					this._HtmlText = value;
					Text = HtmlToText(this._HtmlText);
				}
			}
		}

		public Size TextSize {
			get {
				if(string.IsNullOrEmpty(Text)) {
					// Empty text reports one by one, so callers never get a zero size.
					return new Size(1, 1);
				}
				return Utils.MeasureString(this, Text, this.ClientRectangle);
			}
		}

		#endregion

		#region public static methods

		public static string HtmlToText(string RawHtml) {
			if(string.IsNullOrEmpty(RawHtml)) {
				return string.Empty;
			}

			// Removes every tag, including ones spanning lines, lazily up to the nearest closing
			// bracket; then entities, tabs and doubled newlines are normalized. Null or empty
			// input gives an empty string.
			RawHtml = Regex.Replace(RawHtml, "<(.|\\n)*?>", string.Empty);

			RawHtml = RawHtml.Replace("&nbsp;", " ");
			RawHtml = RawHtml.Replace("/>", "");
			RawHtml = RawHtml.Replace("\t", "");
			RawHtml = RawHtml.Replace("\n\n", "\n");
			RawHtml = RawHtml.Replace("\\'", "'");
			return RawHtml.Trim();
		}

		#endregion

		#region Protected Methods

		protected override void OnDrawControl(Graphics g) {
			if(!string.IsNullOrEmpty(Text)) {
				Rectangle textRect = this.ClientRectangle;
				textRect.X += TextOffset;
				textRect.Width -= TextOffset;

				// The shadow is the same text offset one scaled pixel right and down, drawn first
				// so the real text lies on top; the offset is undone afterwards.
				if(ShadowColor != Color.Transparent) {
					textRect.X += Utils.ScaleX(1);
					textRect.Y += Utils.ScaleY(1);
					using(SolidBrush brush = new SolidBrush(ShadowColor)) {
						g.DrawString(Text, Font, brush, textRect, Format);
					}
					textRect.X -= Utils.ScaleX(1);
					textRect.Y -= Utils.ScaleY(1);
				}
				using(SolidBrush brush = new SolidBrush(this.ForeColor)) {
					g.DrawString(Text, Font, brush, textRect, Format);
				}
			}
		}

		protected override void ReleaseManagedResources() {
			this.Format = null;

			base.ReleaseManagedResources();
		}

		#endregion
	}
}
