/*
 * Orders tags by ordinal comparison of their Name strings, for example "Filter" before "Selection"
 * and any uppercase letter before any lowercase one, and throws ArgumentNullException for a null
 * tag.
 */
using System.Collections.Generic;

namespace DorroZa.ApplicationServices.Tagging
{
    /// <summary>
    /// Compares 2 tags.
    /// </summary>
    internal class TagComparer : IComparer<ITag>
    {
        public TagComparer()
        {
        }

        /// <summary>
        /// One shared, stateless instance, which TagHolder's sorted set uses for both ordering and
        /// equality.
        /// </summary>
        public static TagComparer Instance { get; } = new TagComparer();

        public int Compare(ITag x, ITag y)
        {
            if (x == null)
            {
                throw new System.ArgumentNullException("x");
            }

            if (y == null)
            {
                throw new System.ArgumentNullException("y");
            }

            return string.CompareOrdinal(x.Name, y.Name);
        }
    }
}
