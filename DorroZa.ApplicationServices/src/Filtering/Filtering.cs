/*
 * Declares a filtering mode service with a current mode, the list of available modes and a current
 * filter expression. Each settable property has its own change event. The filter expression is a
 * predicate that decides whether a network node is included.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Filtering
{
    public interface IFilteringModeService
    {
        [SuppressMessage( "Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly" )]
        FilteringMode CurrentMode { get; set; }

        IList<FilteringMode> AvailableModes { get; }
        event Action<FilteringMode> CurrentModeChanged;

        IFilterExpression CurrentFilterExpression { get; set; }
        event Action<IFilterExpression> CurrentFilterExpressionChanged;
    }

    public interface IFilterExpression
    {
        bool Includes(INetworkNode node);
    }
}
