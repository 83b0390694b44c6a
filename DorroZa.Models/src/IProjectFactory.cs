/*
 * Builds a project from a working directory, annotated as non-null and non-empty, and from
 * non-null settings.
 */
using Common = DorroZa.Common;

namespace DorroZa.Models
{
    public interface IProjectFactory
    {
        IProject Create([Escape(CanBeNull = false, CanBeEmpty = false)] string workingDirectory, [Escape(CanBeNull = false)] Common.IProjectSettings settings);
}
}
