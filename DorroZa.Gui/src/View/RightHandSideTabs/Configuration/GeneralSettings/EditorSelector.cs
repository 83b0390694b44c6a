/*
 * Builds in code the editor template for each setting row in the general settings editor.
 * SelectTemplate casts the item to SettingViewModel, so an item of any other type throws
 * InvalidCastException. GetEditorTemplateFor then picks one editor by checking, in order, a fixed
 * setting id, the enum subclass and a bool type, and otherwise falls back to a text box. Every
 * editor except the fixed-id label binds two-way to the setting's Value and updates the source on
 * each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings;
using TextBox = System.Windows.Controls.TextBox;

namespace DorroZa.Gui.View.RightHandSideTabs.Configuration.GeneralSettings
{
    public class EditorSelector : DataTemplateSelector
    {
        /// <summary>
        /// Given to each enum combo box, so its dropdown entries and its selection box use the
        /// templates that selector picks.
        /// </summary>
        private readonly ComboBoxItemTemplateSelector m_enumComboTemplateSelector;

        public EditorSelector(
            ComboBoxItemTemplateSelector enumComboTemplateSelector)
        {
            // Rejecting null here means enum editors never get a null item template selector.
            if (enumComboTemplateSelector == null)
                throw new ArgumentNullException("enumComboTemplateSelector");

            m_enumComboTemplateSelector = enumComboTemplateSelector;
        }

        public override DataTemplate SelectTemplate(
            object item,
            DependencyObject container)
        {
            return GetEditorTemplateFor((SettingViewModel) item);
        }

        private DataTemplate GetEditorTemplateFor(SettingViewModel setting)
        {
            FrameworkElementFactory factory;

            // This is checked first, so this setting shows a fixed italic label with no binding,
            // whatever its type.
            if (setting.Id == "time.sethosttime")
            {
                factory = new FrameworkElementFactory(typeof(TextBlock));
                factory.SetValue(TextBlock.FontStyleProperty, FontStyles.Italic);
                factory.SetValue(TextBlock.TextProperty, "Use current date/time");
            }
            else if (setting is EnumSettingViewModel)
            {
                var enumSetting = (EnumSettingViewModel) setting;

                factory =
                    new FrameworkElementFactory(typeof (ComboBox));

                factory.SetValue(Grid.IsSharedSizeScopeProperty, true);
                factory.SetValue(
                    FrameworkElement.VerticalAlignmentProperty,
                    VerticalAlignment.Center);
                factory.SetValue(
                    ItemsControl.ItemTemplateSelectorProperty,
                    m_enumComboTemplateSelector);

                var binding =
                    new Binding("Value")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger =
                            UpdateSourceTrigger.PropertyChanged
                    };

                factory.SetValue(
                    Selector.SelectedValueProperty,
                    binding);

                // The item list is taken from this setting when the template is built rather than
                // bound, so each call builds a template for one setting only.
                factory.SetValue(
                    ItemsControl.ItemsSourceProperty,
                    enumSetting.Values);

                // Together with SelectedValue bound to Value, the combo box selects the entry in
                // Values whose own Value equals the setting's Value, and it writes that entry's
                // Value back when the selection changes.
                factory.SetValue(Selector.SelectedValuePathProperty,
                                 "Value");
            }
            else if (setting.Type == typeof(bool))
            {
                var binding =
                    new Binding("Value")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger =
                            UpdateSourceTrigger.PropertyChanged
                    };

                factory =
                    new FrameworkElementFactory(typeof (CheckBox));

                factory.SetValue(ToggleButton.IsCheckedProperty, binding);
            }
            else
            {
                var binding =
                    new Binding("Value")
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger =
                            UpdateSourceTrigger.PropertyChanged
                    };

                factory = new FrameworkElementFactory(typeof (TextBox));
                factory.SetValue(TextBox.TextProperty, binding);
            }

            // A fresh template is created on every call; nothing is cached.
            return new DataTemplate { VisualTree = factory };
        }
    }
}
