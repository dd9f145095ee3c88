using System.Windows.Controls;
using System.Windows.Input;
using norlelio.UI.Command;

namespace norlelio.UI.CustomControl
{
    /// <summary>
    /// The signed-in user in the title bar. A click opens its menu; leaving it closes the menu
    /// through CustomCommands.UserInfoMouseLeaveCommand (set by the TitileBar).
    /// </summary>
    public class UserPanel : ContentControl
    {
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (ContextMenu != null)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                ContextMenu.IsOpen = true;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (ContextMenu != null && !ContextMenu.IsMouseOver)
            {
                CustomCommands.UserInfoMouseLeaveCommand?.Execute(this);
            }
        }
    }
}
