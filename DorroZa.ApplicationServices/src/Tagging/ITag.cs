/*
 * Defines a tag, whose only member is its name.
 */
namespace DorroZa.ApplicationServices.Tagging
{
    public interface ITag
    {
        string Name { get; }
    }
}
