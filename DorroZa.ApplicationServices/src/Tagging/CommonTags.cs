namespace DorroZa.ApplicationServices.Tagging
{
    /// <summary>
    /// Common tags, those that are known UI-wide.
    /// </summary>
    public static class CommonTags
    {
        /// <summary>
        /// Gets the selection tag (selected or not).
        /// </summary>
        public static readonly ITag Selection = new Tag("Selection");

        /// <summary>
        /// Gets the filter tag (filtered or not).
        /// </summary>
        public static readonly ITag Filter = new Tag("Filter");

        /// <summary>
        /// Gets the "newly detected" tag (a devicenode that is new in the network).
        /// </summary>
        /// <remarks>Added by the discovery service.</remarks>
        public static readonly ITag NewlyDetected = new Tag("NewlyDetected");
    }

    /// <summary>
    /// Generic tag used by devicenode/network.
    /// </summary>
    public class Tag : ITag
    {
        /// <summary>
        /// Only this assembly is allowed to create tags.
        /// </summary>
        /// <param name="name"></param>
        internal Tag(string name)
        {
            // Tags compare by Name in TagComparer, so a null name is rejected here.
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            // Two Tag instances with the same name count as one tag in a TagHolder's sorted set.
            this.Name = name;
        }

        public string Name { get; }
    }
}
