/*
 * ItemType tags list entries, and SmoothListItem is the abstract base for rows of a SmoothListBox.
 * Its constructor sets a default height of 50 scaled pixels, RowNum to -1, and a top equal to the
 * parent's current ItemsHeight. Height and Top are abstract, so subclasses decide how these fields
 * are reported.
 */
namespace Dallevia.MobileControls
{
    public enum ItemType
    {
        UnknownItem,

        DataItem,

        Separator
    }

    public abstract class SmoothListItem
    {
        protected const int ITEM_HEIGHT = 50;

        protected SmoothListBox _Parent;

        protected ItemType _Type;

        protected int _RowNum;
        protected int _Height;
        protected int _Top;

        public ItemType Type { get { return _Type; } }

        public int RowNum { get { return _RowNum; } }

        public abstract int Height { get; }
        public abstract int Top { get; }

        protected SmoothListItem(SmoothListBox Parent)
        {
            _Parent = Parent;
            _RowNum = -1;
            _Height = Utils.ScaleY(ITEM_HEIGHT);
            // ItemsHeight covers only the items already in the list, so the top is fixed at
            // construction and does not follow later changes to rows above.
            _Top = Parent.ItemsHeight;
        }
    }
}
