/*
 * Immutable pair of a filtering behaviour kind and the label shown for it, both fixed by the
 * constructor.
 */
namespace DorroZa.ApplicationServices.Filtering
{
    public class FilteringMode
    {
        public FilteringMode(TypeEnum type, string label)
        {
            Type = type;
            Label = label;
        }

        public TypeEnum Type { get; }
        public string Label { get; }

        public enum TypeEnum
        {
            Highlighting,
            PartialFiltering,
            Filtering,
        }
    }
}
