/*
 * Chooses between two combo box item templates. SelectedItemTemplate is used when the item's
 * container is templated by a ComboBox itself, as the selection box showing the current value is.
 * ItemTemplate is used otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.GeneralSettings
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedItemTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var isInTextBox = false;

            // A null container, or one that is not a FrameworkElement, gets ItemTemplate.
            var parentVisual = container as FrameworkElement;

            if (parentVisual != null)
            {
                var togglePart = parentVisual.TemplatedParent as ComboBox;

                if (null != togglePart)
                    isInTextBox = true;
            }

            if (isInTextBox)
                return SelectedItemTemplate;
            return ItemTemplate;
        }
    }
}
