/*
 * Returns an attached object, chosen by the requested type argument.
 */
namespace DorroZa.Common
{
    public interface IAttachedObjectBinder
    {
        TObject GetAttachedObject<TObject>();
    }
}
