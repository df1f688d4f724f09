/*
 * An opaque ScrollableControl: its constructor turns IsTransparent off.
 */
namespace Dallevia.MobileControls
{
    public class Panel : ScrollableControl
    {
        public Panel()
            : base()
        {
            this.IsTransparent = false;
        }
    }
}
