/*
 * A color together with the RGB distance within which Colorize treats other colors as the same
 * color and leaves them unchanged.
 */
namespace DorroZa.Common
{
    public class FuzzyColor
    {
        public FuzzyColor(System.Windows.Media.Color color, double equivalenceDistance)
        {
            Color = color;
            EquivalenceDistance = equivalenceDistance;
        }
        
        public System.Windows.Media.Color Color { get; }

        public double EquivalenceDistance { get; }
    }
}
