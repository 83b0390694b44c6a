/*
 * Four modes; None is 0, so it is the default of an unset value.
 */
namespace DorroZa.Common
{
    public enum FrntMode
    {
        None = 0,
        FocalPoint = 1,
        Member = 2,
        Disabled = 3
    }
}
