/*
 * Creates background workers; one overload takes an allowImmediateExit flag.
 */
namespace DorroZa.Common
{
	public interface ISerializingBackgroundWorkerFactory
	{
		ISerializingBackgroundWorker Create();
		ISerializingBackgroundWorker Create(bool allowImmediateExit);
	}
}
