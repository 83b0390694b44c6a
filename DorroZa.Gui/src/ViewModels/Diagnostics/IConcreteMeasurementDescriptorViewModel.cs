/*
 * Adds a flag for being chosen for measurement, a legend colour, a shown flag and the wrapped
 * concrete descriptor to the abstract descriptor view model.
 */
using System.Windows.Media;
using DorroZa.Diagnostics.Descriptors;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IConcreteMeasurementDescriptorViewModel : IAbstractMeasurementDescriptorViewModel
    {
        bool IsChosenForMeasurements { get; set; }

        Color LegendColor { get; set; }

        IConcreteMeasurementDescriptor MeasurementDescriptor { get; }

        bool ShouldBeShown { get; set; }
    }
}
