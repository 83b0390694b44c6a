/*
 * Backs search with a search string, results in a range observable collection, a flag for whether
 * there is any result, and the selected result.
 */
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels
{
    public interface ISearchViewModel
    {
        string SearchString { get; set; }

        bool HasAnySearchResultItem { get; }

        RangeObservableCollection<SearchResultItem> SearchResultItemCollection { get; }

        SearchResultItem SelectedSearchResultItem { get; set; }
    }
}
