/*
 * Exposes the filtering service's available modes and current mode to the view. It holds no state
 * of its own: every read and write goes straight to the service passed to the constructor.
 */
using System;
using System.Collections.Generic;
using DorroZa.ApplicationServices.Filtering;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class FilteringModeSelectorViewModel : IFilteringModeSelectorViewModel
    {
        private readonly IFilteringModeService m_filteringModeService;

        public FilteringModeSelectorViewModel(
            IFilteringModeService filteringModeService)
        {
            if (filteringModeService == null) throw new ArgumentNullException(nameof(filteringModeService));

            m_filteringModeService = filteringModeService;
        }

        #region IFilteringModeSelectorViewModel Members

        /// <summary>
        /// Returns the service's list itself, so the view sees whatever that list holds at the time
        /// of reading.
        /// </summary>
        public IList<FilteringMode> AvailableModes => m_filteringModeService.AvailableModes;

        public FilteringMode CurrentMode
        {
            get { return m_filteringModeService.CurrentMode; }
            set { m_filteringModeService.CurrentMode = value; }
        }

        #endregion
    }
}
