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
}
