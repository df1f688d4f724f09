using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    /// <summary>
    /// Wrapper of the soft input panel (the on-screen keyboard). It only tracks whether the panel
    /// shows and the screen area left above it; no keyboard is drawn or driven.
    /// </summary>
    public class InputPanel
    {
        #region Constants

        /// <summary>
        /// Unscaled height of the Windows Mobile keyboard.
        /// </summary>
        private const int KEYBOARD_HEIGHT = 80;

        #endregion

        #region Fields

        private static readonly InputPanel _Instance = new InputPanel();
        private static bool _Visible;

        #endregion

        #region Events

        public event EventHandler EnabledChanged;

        #endregion

        #region Properties

        public static InputPanel Instance
        {
            get { return _Instance; }
        }

        public static bool Visible
        {
            get { return _Visible; }
            set
            {
                // Raised only on a real change.
                if (_Visible != value)
                {
                    _Visible = value;

                    if (_Instance.EnabledChanged != null)
                        _Instance.EnabledChanged(_Instance, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The screen's working area, less the keyboard at its bottom while the panel shows.
        /// </summary>
        public Rectangle VisibleDesktop
        {
            get
            {
                var Desktop = Screen.PrimaryScreen.WorkingArea;
                if (_Visible)
                    Desktop.Height -= Utils.ScaleY(KEYBOARD_HEIGHT);

                return Desktop;
            }
        }

        #endregion
    }
}
