/*
 * Holds the current filtering mode and filter expression, and announces each change through its
 * own event. Setting the expression first walks every node of the open project, adding the filter
 * tag to nodes the expression excludes and removing it from the rest. Only then is the event
 * raised, so listeners see the nodes already tagged. The modes on offer come from one static list
 * of three shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models;
using DorroZa.ApplicationServices.Tagging;

namespace DorroZa.ApplicationServices.Filtering
{
    public class FilteringModeService : IFilteringModeService
    {
        /// <summary>
        /// Shared by all instances and handed out as-is through AvailableModes. The constructor
        /// picks its default from here with Single, which needs exactly one Highlighting entry.
        /// </summary>
        static readonly IList<FilteringMode> s_availableModes = new List<FilteringMode>
        {
            new FilteringMode(FilteringMode.TypeEnum.Filtering,                 "Filter devices"),
            new FilteringMode(FilteringMode.TypeEnum.PartialFiltering,          "Filter devices (dim only)"),
            new FilteringMode(FilteringMode.TypeEnum.Highlighting,              "Highlight devices"),
        };
        readonly IGlobalState m_globalState;

        FilteringMode                   m_currentMode;
        IFilterExpression               m_currentFilterExpression;

        public FilteringModeService(IGlobalState globalState)
        {
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            m_globalState = globalState;
            // Goes through the setter, but no handler can be attached yet, so the event has
            // nothing to notify here.
            CurrentMode = s_availableModes.Single(m => m.Type == FilteringMode.TypeEnum.Highlighting);
        }

        public IList<FilteringMode> AvailableModes { get { return s_availableModes; } }

        public FilteringMode CurrentMode
        {
            get { return m_currentMode; }
            set
            {
                // The event is raised on every set, even when the value is unchanged.
                m_currentMode = value;
                CurrentModeChanged?.Invoke(m_currentMode);
            }
        }

        public event Action<FilteringMode> CurrentModeChanged;

        public IFilterExpression CurrentFilterExpression
        {
            get { return m_currentFilterExpression; }
            set
            {
                m_currentFilterExpression = value;
                UpdateFilterTagsOnNodeObjects();
                CurrentFilterExpressionChanged?.Invoke(m_currentFilterExpression);
            }
        }

        public event Action<IFilterExpression> CurrentFilterExpressionChanged;

        void UpdateFilterTagsOnNodeObjects()
        {
            var project = m_globalState.CurrentlyOpenProject;
            // With no project open, the tags are left alone, but the setter still raises the
            // change event.
            if (project == null)
                return;

            project.PhysicalNetwork.Nodes.ForEach(n =>
                {
                    // A null expression counts as including every node, so clearing the filter
                    // removes the tag from all of them.
                    if (m_currentFilterExpression == null || m_currentFilterExpression.Includes(n))
                        n.GetAttachedObject<ITagHolder>().RemoveTag(CommonTags.Filter);
                    else
                        n.GetAttachedObject<ITagHolder>().AddTag(CommonTags.Filter);
                });
        }

    }
}
