/*
 * An integer X and Y position used in project templates.
 */
namespace DorroZa.Models.ProjectTemplates
{
    public interface IPoint
    {
        int X { get; }
        int Y { get; }
    }
}
