using System;

namespace DorroZa.Models
{
    /// <summary>
    /// Marks a parameter or property whose value the receiver keeps beyond the call; CanBeNull
    /// and CanBeEmpty tell whether null or an empty value may be passed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    public sealed class EscapeAttribute : Attribute
    {
        public bool CanBeNull { get; set; } = true;

        public bool CanBeEmpty { get; set; } = true;
    }
}
