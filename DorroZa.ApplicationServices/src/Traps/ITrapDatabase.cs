/*
 * Gives access to trap entries only through a query run with a lock, and raises an event for each
 * added trap.
 */
using System.Collections.Generic;
using System;

namespace DorroZa.ApplicationServices.Traps
{
    public interface ITrapDatabase
    {
        T LockedQuery<T>(Func<IEnumerable<TrapEntry>, T> query);

        event Action<TrapEntry> TrapAdded;
    }
}
