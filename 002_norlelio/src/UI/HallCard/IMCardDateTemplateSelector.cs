/*
 * Chooses the card template from the item's exact runtime type: IMHall gets hall_card, and IMRoom
 * gets room_card.
 */
using briredor.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace norlelio.UI.HallCard
{
    /// <summary>
    /// 房间，大厅选择
    /// </summary>
    public class IMCardDateTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item,DependencyObject container)
        {
            if(item != null)
            {
                Type type = item.GetType();
                Application app = Application.Current;
                // The types are compared exactly, so a subclass of IMHall or IMRoom matches
                // neither branch.
                if(type == typeof(IMHall))
                {
                    return (DataTemplate)app.FindResource("hall_card");
                }
                else if (type == typeof(IMRoom))
                {
                    return (DataTemplate)app.FindResource("room_card");
                }
            }
            // Null items and unmatched types get the base selector's result, which is null.
            return base.SelectTemplate(item, container);
        }
    }
}
