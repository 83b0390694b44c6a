/*
 * Contract for registering actions and stepping undo and redo, with availability flags.
 */
namespace DorroZa.Common
{
    public interface IActionManager
    {
        void Reset();
        void Register(IAction action);

        bool CanUndo { get; }
        bool CanRedo { get; }

        void Undo();
        void Redo();
    }
}
