/*
 * Control collection whose Add, Remove and Clear pass straight to the base collection; the owner
 * is also kept as a ScrollableControl, which is null when the owner is another kind of control.
 */
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    public class CustomControlCollection : Control.ControlCollection
    {
        private ScrollableControl _Owner;

        public CustomControlCollection(Control Owner)
            : base(Owner)
        {
            _Owner = Owner as ScrollableControl;
        }

        public override void Add(Control Value)
        {
            base.Add(Value);
        }

        public override void Remove(Control Value)
        {
            base.Remove(Value);
        }

        public override void Clear()
        {
            base.Clear();
        }
    }
}
