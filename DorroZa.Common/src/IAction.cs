/*
 * Reversible operation: Redo applies its effect, Undo reverses it.
 */
namespace DorroZa.Common
{
    public interface IAction
    {
        void Redo();
        void Undo();
    }
}
