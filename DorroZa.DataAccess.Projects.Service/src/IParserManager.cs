namespace DorroZa.DataAccess.Projects.Service
{
    using System;
    using Parsers;

    /// <summary>
    /// Service which keeps all upgraders in memory and can return the proper upgrader for a given version of the XML project file.
    /// </summary>
    public interface IParserManager
    {
        /// <summary>
        /// Returns the version of the current, most recent parser and upgrader (which should be the concrete types IProjectParser and IProjectUpgrader if implemented that way...).
        /// </summary>
        Version CurrentParserVersion { get; }

        /// <summary>
        /// Returns a matching parser for a given project file version, or null if no parser handles that version (a file too new,
        /// or too old to be supported).
        /// </summary>
        /// <param name="v">Version of a project file of which a parser should be returned.</param>
        /// <returns>IProjectParser instance.</returns>
        IProjectParser GetParserFor(Version v);
    }
}
