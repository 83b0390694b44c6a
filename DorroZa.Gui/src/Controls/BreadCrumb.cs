/*
 * Immutable pair of a display label and the model object that one breadcrumb step stands for.
 */
namespace DorroZa.Gui.Controls
{
    public class BreadCrumb
    {
        public string Label { get; }

        public object Model { get; }

        public BreadCrumb(string label, object model)
        {
            this.Label = label;
            this.Model = model;
        }
    }
}
