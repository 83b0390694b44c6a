/*
 * Immutable pair of a recent project's full path and the text shown for it, with both values
 * required to be non-null.
 */
using System;

namespace DorroZa.Gui.ViewModels
{
    public class RecentProjectViewModel : IRecentProjectViewModel
    {
        public RecentProjectViewModel(string fullPath, string screenRepresentation)
        {   
            if (fullPath == null) throw new ArgumentNullException("fullPath");
            if (screenRepresentation == null) throw new ArgumentNullException("screenRepresentation");

            FullPath = fullPath;
            ScreenRepresentation = screenRepresentation;
        } 
        public string FullPath { get; }
        public string ScreenRepresentation { get; }
    }
}
