/*
 * Picks the DataTemplate for a grid column: when the item is an ItemSelector and the container is
 * a FrameworkElement, it looks up the "ItemColumnTemplate" resource from that element, and
 * otherwise returns null.
 */
using System.Windows.Controls;
using System.Windows;

namespace ORV.Controls.TableHelper
{
    public class ItemColumnTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var control = container as FrameworkElement;
            if (control != null && item != null && item is ItemSelector)
            {
                return control.FindResource("ItemColumnTemplate") as DataTemplate;
            }
            return null;
        }
    }
}
