/*
 * Lifecycle shared by commands: prepare, apply, cancel, plus cancellation flags.
 */
namespace DorroZa.Common
{
    public interface ICommandBase
    {
        void Prepare();
        void Apply();
        void Cancel();

        bool IsCancelled { get; }
        bool IsCancellable { get; }
    }
}
