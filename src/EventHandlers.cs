namespace Dallevia.MobileControls 
{   
    /// <summary>
    /// This event is used in every place that's necessary to notify a simple event.
    /// </summary>
    public delegate void CustomEventHandler();   
 
    /// <summary>
    /// This event is used to notify that a data request is necessary.
    /// </summary>
    /// <param name="Page">Current page where the data request is needed.</param>
    public delegate void DataRequestedEventHandler(int Page);

    /// <summary>
    /// This event is used to notify that the creation of a control on a SmoothListBox (like items or elements inside).
    /// </summary>
    /// <param name="item">Item on the listbox.</param>
    public delegate void SmoothListBoxItemEventHandler(object item);
}
