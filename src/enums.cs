namespace Dallevia.MobileControls
{
	/// <summary>
	/// Scroll directions available for the custom labels.
	/// </summary>
	public enum ScrollDirection {
		
        /// <summary>
        /// Horizontal movement
        /// </summary>
        LeftRight,
		
        /// <summary>
        /// Vertical movement.
        /// </summary>
        UpDown
	}

    /// <summary>
    /// Animation effects available for page transitions.
    /// </summary>
    public enum AnimationEfect
    {
        /// <summary>
        /// No animation.
        /// </summary>
        None = 0,

        /// <summary>
        /// Slide animation.
        /// </summary>
        Slide = 1,

        /// <summary>
        /// Fold animation.
        /// </summary>
        Fold = 2,

        /// <summary>
        /// Hide and show animation.
        /// </summary>
        HideShow = 3,

        /// <summary>
        /// Morph animation.
        /// </summary>
        Mogph = 4,

        /// <summary>
        /// Shrink and stretch animation.
        /// </summary>
        ShrinkStretch = 5
    }

    /// <summary>
    /// The type of buffered items.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// Previouse page buffered item.
        /// </summary>
        PrevPage = 0,

        /// <summary>
        /// Current content buffered item.
        /// </summary>
        Content = 1,

        /// <summary>
        /// Next page buffered item.
        /// </summary>
        NextPage = 2,

        /// <summary>
        /// The item count for buffered items.
        /// </summary>
        Ad = 3
    }
}
