/*
 * Base type for filter tree nodes: each holds an optional filter expression, fixed at
 * construction, and defines its own equality.
 */
using DorroZa.ApplicationServices.Filtering;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public abstract class Base : WeViewModelBase
    {
        public abstract bool Equals(Base obj);

        protected Base(IFilterExpression filterExpression = null)
        {
            FilterExpression = filterExpression;
        }

        public virtual IFilterExpression FilterExpression { get; }
    }
}
