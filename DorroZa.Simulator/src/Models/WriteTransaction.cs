/*
 * Holds a write lock for its lifetime: the constructor blocks until the lock is acquired, and
 * Dispose releases it.
 */
using System;
using System.Threading;

namespace DorroZa.Simulator.Models
{
    public class WriteTransaction : IDisposable
    {
        private readonly ReaderWriterLockSlim m_lock;

        public WriteTransaction(ReaderWriterLockSlim @lock)
        {
            if (@lock == null)
                throw new ArgumentNullException(nameof(@lock));

            @lock.EnterWriteLock();
            m_lock = @lock;
        }

        public void Dispose()
        {
            // Must run once, on the thread that acquired the lock.
            m_lock.ExitWriteLock();
        }
    }
}
