namespace briredor.BLL.Model
{
    /// <summary>
    /// How a message is shown (MessageContent.DisplayType): in the message centre, as a pop-up,
    /// or both.
    /// </summary>
    public enum MessageDisplayType
    {
        Message = 1,
        Popup = 2,
        Popup_Tip = 3
    }
}
