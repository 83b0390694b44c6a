/*
 * Keeps a set of tags attached to one object and reports each real change through TagChanged.
 * Selection and Filter are handled separately: they live in two boolean fields, and every other
 * tag goes into a SortedSet ordered by TagComparer. AddTag, RemoveTag and HasTag first check for
 * those two tags by reference and only then fall through to the set. Tags yields Selection, then
 * Filter, then the sorted rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.ApplicationServices.Tagging
{
    /// <summary>
    /// Holds tags inside any object.
    /// </summary>
    public class TagHolder : ITagHolder
    {
        /// <summary>
        /// These two flags stand in for Selection and Filter, so those two tags never enter m_tags.
        /// </summary>
        private bool m_isSelected;
        private bool m_isFiltered;
        /// <summary>
        /// The set is ordered and deduplicated by ordinal Name, so two distinct tag objects with
        /// equal names count as one tag.
        /// </summary>
        private readonly ISet<ITag> m_tags = new SortedSet<ITag>(TagComparer.Instance);

        public TagHolder(object @object)
        {
            if (@object == null)
            {
                throw new ArgumentNullException("object");
            }

            this.Object = @object;
        }

        /// <summary>
        /// Arguments are this holder, the tag, and true when the tag was added or false when it was
        /// removed.
        /// </summary>
        public event Action<ITagHolder, ITag, bool> TagChanged;

        /// <summary>
        /// The == checks compare references, so only the CommonTags instances take the boolean
        /// path; a different tag object that happens to be named "Selection" goes into the set
        /// instead.
        /// </summary>
        public void AddTag(ITag tag)
        {
            // Common cases.
            if (tag == CommonTags.Selection)
            {
                SetSelected(true);
                return;
            }

            if (tag == CommonTags.Filter)
            {
                SetIsFiltered(true);
                return;
            }

            // Add returns false when a tag with the same name is already present, so no event is
            // raised for a duplicate.
            if (m_tags.Add(tag))
            {
                RaiseAddedTag(tag);
            }
        }

        public void RemoveTag(ITag tag)
        {
            // Common cases.
            if (tag == CommonTags.Selection)
            {
                SetSelected(false);
                return;
            }

            if (tag == CommonTags.Filter)
            {
                SetIsFiltered(false);
                return;
            }

            if (m_tags.Remove(tag))
            {
                RaiseRemovedTag(tag);
            }
        }

        public bool HasTag(ITag tag)
        {
            // Common cases
            if (tag == CommonTags.Selection)
            {
                return m_isSelected;
            }

            if (tag == CommonTags.Filter)
            {
                return m_isFiltered;
            }

            // Contains goes through the comparer, so any tag object with a matching name is found.
            return m_tags.Contains(tag);
        }

        public object Object { get; }

        /// <summary>
        /// The sequence is lazy and reads the current state on each enumeration; for example, a
        /// selected holder with tags "B" and "A" yields Selection, A, B.
        /// </summary>
        public IEnumerable<ITag> Tags
        {
            get
            {
                if (m_isSelected)
                {
                    yield return CommonTags.Selection;
                }

                if (m_isFiltered)
                {
                    yield return CommonTags.Filter;
                }

                foreach (var tag in m_tags)
                {
                    yield return tag;
                }
            }
        }

        /// <summary>
        /// Returns without raising the event when the value is unchanged, so adding Selection twice
        /// raises TagChanged once; SetIsFiltered follows the same rule.
        /// </summary>
        private void SetSelected(bool value)
        {
            if (value == m_isSelected)
            {
                return;
            }

            m_isSelected = value;

            if (value)
            {
                RaiseAddedTag(CommonTags.Selection);
            }
            else
            {
                RaiseRemovedTag(CommonTags.Selection);
            }
        }

        private void SetIsFiltered(bool value)
        {
            if (value == m_isFiltered)
            {
                return;
            }

            m_isFiltered = value;

            if (value)
            {
                RaiseAddedTag(CommonTags.Filter);
            }
            else
            {
                RaiseRemovedTag(CommonTags.Filter);
            }
        }

        private void RaiseAddedTag(ITag tag)
        {
            var handler = this.TagChanged;
            handler?.Invoke(this, tag, true);
        }

        private void RaiseRemovedTag(ITag tag)
        {
            var handler = this.TagChanged;
            handler?.Invoke(this, tag, false);
        }
    }
}
