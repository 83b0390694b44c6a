/*
 * View model for a leaf measurement that the user can select, show or hide. It tells the
 * diagnostics view model about each change in state. Selecting it forces it to be visible and then
 * adds it to the diagnostics view model. Clearing the selection removes it. The visibility flag
 * calls ShowMeasurement or HideMeasurement only when the value actually changes. The legend color
 * starts as a preset color chosen from the object's hash.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using DorroZa.Diagnostics.Descriptors;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    // ViewModel для конечного описателя измерения, которое
    // может быть измерено, отображено и сохранено.
    public class ConcreteMeasurementDescriptorViewModel : AbstractMeasurementDescriptorViewModel, IConcreteMeasurementDescriptorViewModel
    {
        private bool m_isChosenForMeasurements;
        private readonly IViewModel m_diagViewModel;
        private Color m_legendColor;
        private bool m_shouldBeShown;

        /// <summary>
        /// Takes the parent as object so that the two public overloads below can share this body
        /// while limiting the parent to a device or a group view model.
        /// </summary>
        protected ConcreteMeasurementDescriptorViewModel(IViewModel diagViewModel, object parent, IConcreteMeasurementDescriptor mdg, IReadOnlyList<Color> presetLegendColors)
            :base(mdg, parent)
        {
            if (diagViewModel == null)
                throw new ArgumentNullException("diagViewModel");
            if (presetLegendColors == null)
                throw new ArgumentNullException("presetLegendColors");

            MeasurementDescriptor = mdg;
            m_diagViewModel = diagViewModel;
            // Starts as visible, so the first selection does not trigger an extra ShowMeasurement
            // call.
            m_shouldBeShown = true;

            // Используем доступную предустановленную цветовую схему для легенды графика.
            int presetColorIndex = (int)((uint)GetHashCode() % (uint)presetLegendColors.Count);
            // The hash is read as unsigned so the remainder is never negative. For example, a hash
            // of -7 becomes 4294967289, and with 5 colors that gives index 4. An empty color list
            // makes the modulo throw DivideByZeroException.
            LegendColor = presetLegendColors[presetColorIndex];
        }

        public ConcreteMeasurementDescriptorViewModel(IViewModel diagViewModel, IMonitoredDeviceViewModel parent, IConcreteMeasurementDescriptor mdg, IReadOnlyList<Color> presetLegendColors)
            : this(diagViewModel, (object)parent, mdg, presetLegendColors)
        {
        }

        public ConcreteMeasurementDescriptorViewModel(IViewModel diagViewModel, IMeasurementDescriptorGroupViewModel parent, IConcreteMeasurementDescriptor mdg, IReadOnlyList<Color> presetLegendColors)
            : this(diagViewModel, (object)parent, mdg, presetLegendColors)
        {
        }

        public bool IsChosenForMeasurements
        {
            get { return m_isChosenForMeasurements; }
            set
            {
                // The equality guard keeps a repeated assignment from adding or removing the same
                // measurement twice.
                if (m_isChosenForMeasurements == value)
                    return;
                m_isChosenForMeasurements = value;
                RaisePropertyChanged(() => IsChosenForMeasurements);

                if (value)
                {
                    // Visibility is forced before the measurement is registered, and it calls
                    // ShowMeasurement only if the measurement had been hidden.
                    ShouldBeShown = true;
                    m_diagViewModel.AddMeasurement(this, shouldBeShown: true);
                }
                else
                    m_diagViewModel.RemoveMeasurement(this);
            }
        }

        public Color LegendColor
        {
            get { return m_legendColor; }
            set
            {
                if (Equals(m_legendColor, value))
                    return;
                m_legendColor = value;
                RaisePropertyChanged(() => LegendColor);
            }
        }

        public IConcreteMeasurementDescriptor MeasurementDescriptor { get; }

        public bool ShouldBeShown
        {
            get { return m_shouldBeShown; }
            set
            {
                if (m_shouldBeShown == value)
                    return;
                m_shouldBeShown = value;
                RaisePropertyChanged(() => ShouldBeShown);

                // This works independently of selection, so a measurement can be hidden or shown
                // whether or not it is chosen.
                if(value)
                    m_diagViewModel.ShowMeasurement(this);
                else
                    m_diagViewModel.HideMeasurement(this);
            }
        }
    }
}
