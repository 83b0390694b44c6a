using System;
using System.Threading;

namespace DorroZa.Simulator.Models
{
    // Two classes available in the BCL that might "look" as if
    // working neatly as a transaction, but doesn't:
    //
    // Monitor.Enter
    // ReaderWriterLock (obsolete)
    //
    // Trouble is that neither of them implement IDisposable so
    // the only way to use them would be to wrap them up.
    //
    // Luckily there is ReaderWriterLockSlim I can use instead

    public class ReadTransaction : IDisposable
    {
        private readonly ReaderWriterLockSlim m_lock;

        public ReadTransaction(ReaderWriterLockSlim @lock)
        {
            if (@lock == null)
            {
                throw new ArgumentNullException("lock");
            }
            // The lock is entered before the field is set, so a failed entry leaves nothing to
            // release; Dispose must be called once, on the same thread, to exit it.
            @lock.EnterReadLock();
            m_lock = @lock;
        }

        public void Dispose()
        {
            m_lock.ExitReadLock();
        }
    }
}
