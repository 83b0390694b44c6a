/*
 * Groups a routing and a management hardening view-model under one tab view-model, exposing each
 * through a get-only property set once in the constructor.
 */
using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening
{
    /// <summary>
    /// The Hardening tab: routing protocol and management protocol hardening.
    /// </summary>
    public class ViewModel : IViewModel
    {
        public ViewModel(Routing.IViewModel routing, Management.IViewModel management)
        {
            // Nulls are rejected before anything is stored, so Routing and Management are never
            // null after construction.
            if (routing == null) throw new ArgumentNullException(nameof(routing));
            if (management == null) throw new ArgumentNullException(nameof(management));

            Routing = routing;
            Management = management;
        }

        public Routing.IViewModel Routing { get; }
        public Management.IViewModel Management { get; }
    }
}
