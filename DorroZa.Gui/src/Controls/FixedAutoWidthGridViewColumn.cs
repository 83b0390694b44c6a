/*
 * Grid view column whose width cannot be set to a fixed value.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.Controls
{
    public class FixedAutoWidthGridViewColumn : GridViewColumn
    {
        static FixedAutoWidthGridViewColumn()
        {
            WidthProperty.OverrideMetadata(typeof (FixedAutoWidthGridViewColumn),
                new FrameworkPropertyMetadata(null, OnCoerceWidth));
        }

        /// <summary>
        /// Coerces any assigned Width to NaN, which GridViewColumn treats as sizing to its content.
        /// </summary>
        private static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            return double.NaN;
        }
    }
}
