/*
 * Builds a GridView's columns at runtime from the view model's Columns list, one column per entry,
 * each with that entry as header and a cell template generated from XAML text. The columns are
 * rebuilt whenever the DataContext changes and whenever the current view model raises
 * PropertyChanged for Columns. The subscription moves with the DataContext. Cell templates are
 * cached by column index, so rebuilds reuse parsed templates. An empty list swaps the list view
 * for a placeholder.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DorroZa.Gui.ViewModels.Dialogs.DeviceImport;

namespace DorroZa.Gui.View.Dialogs.DeviceImport
{
    public partial class DialogView : Dialogs.DialogView
    {
        private DialogViewModel m_viewModel;
        /// <summary>
        /// Keyed by column index only, because a generated template depends on nothing but that
        /// index.
        /// </summary>
        private readonly IDictionary<int, DataTemplate> m_cachedCellTemplates = new Dictionary<int, DataTemplate>();

        public DialogView()
        {
            InitializeComponent();

            m_viewModel = DataContext as DialogViewModel;

            BuildColumns();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the previous view model first stops it from triggering rebuilds after
            // the DataContext has moved on.
            if (m_viewModel != null) m_viewModel.PropertyChanged -= OnRowsChanged;
            m_viewModel = DataContext as DialogViewModel;
            if (m_viewModel != null) m_viewModel.PropertyChanged += OnRowsChanged;

            BuildColumns();
        }

        private void OnRowsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof yields just "Columns", so changes to any other property are ignored.
            if (e.PropertyName == nameof(m_viewModel.Columns))
            {
                BuildColumns();
            }
        }

        private void BuildColumns()
        {
            // Clearing comes before the null check, so a null or non-DialogViewModel context
            // leaves the grid with no columns.
            GridView.Columns.Clear();
            if (m_viewModel == null) return;
            var column = 0;
            foreach (var viewModelColumn in m_viewModel.Columns)
            {
                // A NaN width makes the column size to its content.
                GridView.Columns.Add(new GridViewColumn
                {
                    Width = double.NaN,
                    Header = viewModelColumn,
                    CellTemplate = LookupCellTemplate(column)
                });
                column++;
            }
            // With zero entries the placeholder shows and the list is hidden, so the user sees a
            // message instead of an empty grid.
            if (m_viewModel.Columns.Count == 0)
            {
                NoImportsPlaceholder.Visibility = Visibility.Visible;
                ListView.Visibility = Visibility.Hidden;
            }
            else
            {
                NoImportsPlaceholder.Visibility = Visibility.Hidden;
                ListView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Parses each index once and then reuses it; rebuilding with 3 columns after 5 reuses the
        /// templates for indexes 0 to 2.
        /// </summary>
        private DataTemplate LookupCellTemplate(int column)
        {
            DataTemplate template;
            if (!m_cachedCellTemplates.TryGetValue(column, out template))
            {
                m_cachedCellTemplates.Add(column, template = CreateCellTemplate(column));
            }
            return template;
        }

        private DataTemplate CreateCellTemplate(int column)
        {
            // Maps the default and x prefixes to the WPF XAML namespaces that the template text
            // needs in order to parse.
            var context = new ParserContext
            {
                XamlTypeMapper = new XamlTypeMapper(new string[0]),
                XmlnsDictionary =
                {
                    {"", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"},
                    {"x", "http://schemas.microsoft.com/winfx/2006/xaml"},
                    {"vm", "vm"},
                    {"v", "v"},
                }
            };

            // Each row is indexed by column: for column 2, Text binds to [2].Text, and the trigger
            // makes the cell red italic when [2].IsValid is false. The doubled braces become
            // literal braces in the binding markup.
            return (DataTemplate)XamlReader.Parse($@"
<DataTemplate>
    <TextBlock Text=""{{Binding [{column}].Text, Mode=OneWay}}"">
        <TextBlock.Style>
            <Style TargetType=""TextBlock"">
                <Style.Triggers>
                    <DataTrigger Binding=""{{Binding [{column}].IsValid}}"" Value=""False"">
                        <Setter Property=""Foreground"" Value=""Red""/>
                        <Setter Property=""FontStyle"" Value=""Italic""/>
                    </DataTrigger>
                </Style.Triggers>
            </Style>
        </TextBlock.Style>
    </TextBlock>
</DataTemplate>", context);
        }
    }
}
