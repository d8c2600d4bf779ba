/*
 * A button that, after its normal click handling, opens its own ContextMenu next to itself.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;

namespace Valdaro.Controls
{
    public class ContextMenuButton : Button
    {
        protected override void OnClick()
        {
            // The base click runs first, so Click handlers and any command execute before the menu
            // opens.
            base.OnClick();

            if (this.ContextMenu != null)
            {
                // This makes the menu position itself relative to this button.
                this.ContextMenu.PlacementTarget = this;
                this.ContextMenu.IsOpen = true;
            }
        }
    }//end-class
}//end-namespace
