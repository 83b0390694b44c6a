namespace DorroZa.DataAccess.Projects.Service.Parsers
{
    using System.Xml.Linq;
    using Models;

    /// <summary>
    /// Parser that can serialize a project to XML document and deserialize project from XML document.
    /// </summary>
    public interface IProjectParser
    {
        /// <summary>
        /// Parses an IProject instance from a given XML document.
        /// </summary>
        /// <param name="workingDirectory">Working directory of parsers and their upgraders.</param>
        /// <param name="document">XML document from which to create the project.</param>
        /// <returns>IProject instance.</returns>
        IProject Parse(string workingDirectory, XDocument document);

        /// <summary>
        /// Serializes a given project to an XML document.
        /// </summary>
        /// <param name="project">Project to be serialized.</param>
        /// <returns>Generated XML document.</returns>
        XDocument Serialize(IProject project);
    }
}
