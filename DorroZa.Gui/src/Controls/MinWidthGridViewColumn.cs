/*
 * Gives a list-view column a minimum width by coercing its Width up to MinWidth. The static
 * constructor registers MinWidth and attaches a coerce callback to Width. Raising MinWidth above
 * the current width re-runs that coercion, so a column is caught whether it is narrowed directly
 * or its minimum goes up.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.Controls
{
    public class MinWidthGridViewColumn : GridViewColumn
    {
        public static readonly DependencyProperty MinWidthProperty;

        public MinWidthGridViewColumn()
        {
            // Replaces the registered default of NaN, so each column starts with a floor of 20.
            MinWidth = 20;
        }

        static MinWidthGridViewColumn()
        {
            MinWidthProperty = DependencyProperty.Register("MinWidth",
                                                            typeof(double),
                                                            typeof(MinWidthGridViewColumn),
                                                            new FrameworkPropertyMetadata(double.NaN, OnMinWidthChanged));
            WidthProperty.OverrideMetadata(typeof(MinWidthGridViewColumn), new FrameworkPropertyMetadata(null, OnCoerceWidth));
        }

        private static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            if (o is MinWidthGridViewColumn column)
            {
                var width = Convert.ToDouble(baseValue);

                // Any comparison with NaN is false, so an auto (NaN) width or a NaN MinWidth
                // passes through unchanged. A width of 10 with MinWidth 20 becomes 20.
                if (width < column.MinWidth)
                    return column.MinWidth;
            }

            return baseValue;
        }

        public double MinWidth
        {
            get => (double)GetValue(MinWidthProperty);
            set
            {
                if (MinWidth == value)
                    return;

                SetValue(MinWidthProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MinWidth)));
            }
        }

        private static void OnMinWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is MinWidthGridViewColumn column)
            {
                var value = o.GetValue(WidthProperty);
                if (value == null)
                    return;

                var width = Convert.ToDouble(value);
                // Only widening is enforced. Lowering MinWidth does not re-run coercion, so a
                // width already lifted to the old minimum keeps that value until Width is set
                // again.
                if (width < column.MinWidth)
                    column.CoerceValue(WidthProperty);
            }
        }
    }
}
