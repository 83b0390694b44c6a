using DorroZa.Common;

namespace DorroZa.Gui
{
    public class SerializingBackgroundWorkerFactory : ISerializingBackgroundWorkerFactory
    {
        /// <summary>
        /// Disposing the worker waits for the actions already added.
        /// </summary>
        public ISerializingBackgroundWorker Create()
        {
            return Create(false);
        }

        public ISerializingBackgroundWorker Create(bool allowImmediateExit)
        {
            return new SerializingBackgroundWorker(allowImmediateExit);
        }
    }
}
