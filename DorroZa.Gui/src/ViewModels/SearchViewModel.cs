/*
 * Keeps a list of device matches in step with the search text. Setting SearchString runs
 * UpdateResults, which clears the list and the selection. When a project is open and the text is
 * not blank, it then fills the list from the search engine. Setting SelectedSearchResultItem to a
 * result sends two messages on the messenger: first select, then pan. Opening another project
 * resets the text, which has no effect when the text is already empty, because blank text always
 * leaves the list empty.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.Messages;

namespace DorroZa.Gui.ViewModels
{
    /// <summary>
    /// Searches the devices of the open project as the text changes; choosing a result selects the
    /// device and pans the topology to it.
    /// </summary>
    public class SearchViewModel : WeViewModelBase, ISearchViewModel
    {
        private readonly IDeviceSearchEngine m_searchEngine;
        private readonly IGlobalState m_globalState;
        private readonly IMessenger m_messenger;
        private string m_searchString = "";
        private SearchResultItem m_selectedSearchResultItem;

        public SearchViewModel(IDeviceSearchEngine searchEngine, IGlobalState globalState, IMessenger messenger)
        {
            if (searchEngine == null) throw new ArgumentNullException(nameof(searchEngine));
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));

            m_searchEngine = searchEngine;
            m_globalState = globalState;
            m_messenger = messenger;
            // Results of the old project point at its devices, so they go with it.
            m_globalState.CurrentlyOpenProjectChanged += project => SearchString = "";
        }

        /// <summary>
        /// The collection is filled with one AddRange call per search, after a Clear.
        /// </summary>
        public RangeObservableCollection<SearchResultItem> SearchResultItemCollection { get; } = new RangeObservableCollection<SearchResultItem>();

        public bool HasAnySearchResultItem => SearchResultItemCollection.Count > 0;

        /// <summary>
        /// Blank text finds nothing; otherwise every word must match some property of a device.
        /// </summary>
        public string SearchString
        {
            get { return m_searchString; }
            set
            {
                // Null is stored as "", so the getter never returns null.
                value = value ?? "";
                // Setting the same text again neither raises a change nor runs the search again.
                if (m_searchString == value) return;
                m_searchString = value;
                RaisePropertyChanged(nameof(SearchString));
                UpdateResults();
            }
        }

        public SearchResultItem SelectedSearchResultItem
        {
            get { return m_selectedSearchResultItem; }
            set
            {
                // Items are compared by reference, so selecting the same item again sends no
                // messages.
                if (ReferenceEquals(m_selectedSearchResultItem, value)) return;
                m_selectedSearchResultItem = value;
                RaisePropertyChanged(nameof(SelectedSearchResultItem));
                // Clearing the selection sends nothing.
                if (value != null)
                {
                    m_messenger.Send(new SelectNodeMessage(value.Device));
                    m_messenger.Send(new PanToNodeRequestMsg(value.Device));
                }
            }
        }

        private void UpdateResults()
        {
            // The field is cleared directly, bypassing the setter, so emptying the list sends no
            // select or pan messages; the change is raised at the end of this method.
            m_selectedSearchResultItem = null;
            SearchResultItemCollection.Clear();
            var project = m_globalState.CurrentlyOpenProject;
            if (project != null && !string.IsNullOrWhiteSpace(m_searchString))
                SearchResultItemCollection.AddRange(m_searchEngine.Find(project, m_searchString.Trim()).Select(match => new SearchResultItem(match)).ToList());
            RaisePropertyChanged(nameof(SelectedSearchResultItem));
            RaisePropertyChanged(nameof(HasAnySearchResultItem));
        }
    }
}
