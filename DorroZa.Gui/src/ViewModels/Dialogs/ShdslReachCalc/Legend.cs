/*
 * Represents one legend entry for a line series on a chart. It pairs the series with its cable
 * diameter and environment, and carries a WPF copy of the series colour plus a selection flag.
 */
using System;
using GalaSoft.MvvmLight;
using OxyPlot.Series;
using DorroZa.Gui.Controls;
using ColorForFill = System.Windows.Media.Color;
using System.Linq.Expressions;

namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public class Legend : WeViewModelBase, ILegend
    {
        public Legend(ICableDiameter cableDiameter, IEnvironment environment, LineSeries series)
        {
            if (cableDiameter == null) throw new ArgumentNullException("cableDiameter");
            if (environment == null) throw new ArgumentNullException("environment");
            if (series == null) throw new ArgumentNullException("series");

            // Copies the four channels of the OxyPlot colour into a WPF Color once, so later
            // changes to series.Color are not reflected.
            Color = new ColorForFill
            {
                R = series.Color.R,
                G = series.Color.G,
                B = series.Color.B,
                A = series.Color.A
            };

            CableDiameter = cableDiameter;
            Environment = environment;
            Series = series;
        }

        public ColorForFill Color { get; private set; }

        public ICableDiameter CableDiameter { get; private set; }

        public IEnvironment Environment { get; private set; }

        public LineSeries Series { get; private set; }

        private bool m_isSelected;
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // Notifies only on an actual change, so setting the same value raises no event.
                if (m_isSelected == value) return;
                m_isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }
}
