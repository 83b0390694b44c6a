/*
 * Lets a TextBlock's inline content be supplied through data binding: each time BindableInlines is
 * assigned, the change callback copies the new sequence into the TextBlock's own Inlines
 * collection, replacing what was there.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace DorroZa.Gui.Controls
{
    /// <summary>
    /// Interaction logic for BindableTextBlock.xaml
    /// </summary>
    public partial class BindableTextBlock : TextBlock
    {
        public static readonly DependencyProperty BindableInlinesProperty = DependencyProperty.Register(
            "BindableInlines", typeof(IEnumerable<Inline>), typeof (BindableTextBlock),
            new PropertyMetadata(null, (o, args) => ((BindableTextBlock) o).OnInlineChanged()));

        public BindableTextBlock()
        {
            InitializeComponent();
        }

        private void OnInlineChanged()
        {
            // Clearing first means a null or empty value leaves the block empty instead of keeping
            // the previous inlines.
            Inlines.Clear();

            if (BindableInlines != null)
            {
                Inlines.AddRange(BindableInlines);
            }
        }

        public IEnumerable<Inline> BindableInlines
        {
            get { return (IEnumerable<Inline>) GetValue(BindableInlinesProperty); }
            set { SetValue(BindableInlinesProperty, value); }
        }
    }
}
