/*
 * Text matching modes: match at the start, anywhere, or the whole value.
 */
namespace DorroZa.Services
{
    public enum MatchMode
    {
        Prefix,
        Substring,
        Whole
    }
}
