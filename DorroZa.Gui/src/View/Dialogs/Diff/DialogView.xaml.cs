/*
 * Shows a text diff in a rich text box. Each time the DataContext changes, the view model's
 * DiffContent becomes a FlowDocument with one paragraph. That paragraph is an italic note when the
 * diff is null or empty, otherwise the diff rendered line by line in colors. The constructor looks
 * up a monospace font among the installed families by name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DorroZa.Gui.ViewModels;
using DorroZa.Gui.ViewModels.Dialogs.Diff;

namespace DorroZa.Gui.View.Dialogs.Diff
{
    public partial class DialogView : Dialogs.DialogView
    {
        public DialogView()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;

            // Consolas is tried first and Courier New second; if neither is installed, the box
            // keeps its default font.
            var font = Fonts.SystemFontFamilies.FirstOrDefault(ff => ff.Source == "Consolas");
            if (font == null)
            {
                // fallback for Win < 7
                font = Fonts.SystemFontFamilies.FirstOrDefault(ff => ff.Source == "Courier New");
            }
            // if font is null, nothing happens
            if (font != null) DiffBox.FontFamily = font;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler expects a non-null IDialogViewModel here; a null DataContext makes the
            // DiffContent access below throw.
            var viewModel = (IDialogViewModel)DataContext;

            var paragraph = string.IsNullOrEmpty(viewModel.DiffContent)
                ? new Paragraph(new Italic(new Run("Files are identical.")))
                : CreateColoredParagraph(viewModel.DiffContent);

            FlowDocument doc = new FlowDocument();
            doc.Blocks.Add(paragraph);
            DiffBox.Document = doc;
        }

        private Paragraph CreateColoredParagraph(string diff)
        {
            Paragraph result = new Paragraph();

            // CRLF is turned into LF first, so each line ends only with the LineBreak added below.
            foreach (string line in diff.Replace("\r\n", "\n").Split('\n'))
            {
                // The color comes only from the first character, so "-foo" is red, "+foo" is green
                // and " foo" is black; header lines starting with "---" or "+++" get the same
                // colors.
                if (line.StartsWith("-"))
                    result.Inlines.Add(
                        new Run(line) {Foreground = Brushes.Red});
                else if (line.StartsWith("+"))
                    result.Inlines.Add(
                        new Run(line) {Foreground = Brushes.Green});
                else
                    result.Inlines.Add(
                        new Run(line) {Foreground = Brushes.Black});
                // A LineBreak follows every line, including the empty piece that a trailing
                // newline leaves at the end.
                result.Inlines.Add(new LineBreak());
            }

            return result;
        }
    }
}
