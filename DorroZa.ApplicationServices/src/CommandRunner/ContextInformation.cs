/*
 * Holds one context's command queue and its five callback lists, and lets Service add, remove and
 * fire the callbacks. Each list is guarded by locking the list itself. Firing holds that lock
 * while the callbacks run, so an add or remove from another thread waits until firing ends. The
 * queue has no lock here and relies on Service for that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.CommandRunner
{
  internal class ContextInformation
  {
    private readonly IList<Action<bool>> m_idleChangedCallbacks = new List<Action<bool>>();
    private readonly IList<Action<int, string>> m_commandProgressCallbacks = new List<Action<int, string>>();
    private readonly IList<Action<object, ICommandBase>> m_commandCompletedCallbacks = new List<Action<object, ICommandBase>>();
    private readonly IList<Action<ICommandBase>> m_commandStartedCallbacks = new List<Action<ICommandBase>>();
    private readonly IList<Action<object, ICommandBase>> m_commandCancelledCallbacks = new List<Action<object, ICommandBase>>();

    public ContextInformation(object context)
    {
      Context = context;
      // Index 0 is the running command; later entries wait in arrival order.
      CommandQueue = new List<CommandTask>();
    }

    internal object Context { get; private set; }
    /// <summary>
    /// Service changes this list only under its own lock.
    /// </summary>
    internal IList<CommandTask> CommandQueue { get; private set; }

    /// <summary>
    /// True only when the queue and all five callback lists are empty; Service then drops this
    /// context from its map.
    /// </summary>
    internal bool MayBeGarbageCollected
    {
      get
      {
        lock (m_idleChangedCallbacks)
        {
          lock (m_commandProgressCallbacks)
          {
            return !CommandQueue.Any()
                   && !m_idleChangedCallbacks.Any()
                   && !m_commandProgressCallbacks.Any()
                   && !m_commandCompletedCallbacks.Any()
                   && !m_commandStartedCallbacks.Any()
                   && !m_commandCancelledCallbacks.Any();
          }
        }
      }
    }

    internal void AddIdleChangedCallback(Action<bool> callback)
    {
      lock (m_idleChangedCallbacks)
      {
        // Duplicates are allowed and each registration is called once; Remove below drops only the
        // first matching entry.
        m_idleChangedCallbacks.Add(callback);
      }
    }

    internal void RemoveIdleChangedCallback(Action<bool> callback)
    {
      lock (m_idleChangedCallbacks)
      {
        m_idleChangedCallbacks.Remove(callback);
      }
    }

    /// <summary>
    /// Callbacks run on the calling thread in registration order; an exception from one of them
    /// stops the rest and reaches the caller.
    /// </summary>
    internal void FireIdleChanged(bool value)
    {
      lock (m_idleChangedCallbacks)
      {
        foreach (var callback in m_idleChangedCallbacks)
        {
          callback(value);
        }
      }
    }

    internal void AddCommandProgressCallback(Action<int, string> callback)
    {
      lock (m_commandProgressCallbacks)
      {
        m_commandProgressCallbacks.Add(callback);
      }
    }

    internal void RemoveCommandProgressCallback(Action<int, string> callback)
    {
      lock (m_commandProgressCallbacks)
      {
        m_commandProgressCallbacks.Remove(callback);
      }
    }

    /// <summary>
    /// Service's status reporter calls this through the UI thread synchronizer.
    /// </summary>
    internal void FireCommandProgress(int percent, string status)
    {
      lock (m_commandProgressCallbacks)
      {
        foreach (var callback in m_commandProgressCallbacks)
        {
          callback(percent, status);
        }
      }
    }

    internal void AddCommandCompletedCallback(Action<object, ICommandBase> callback)
    {
      lock (m_commandCompletedCallbacks)
      {
        m_commandCompletedCallbacks.Add(callback);
      }
    }

    internal void RemoveCommandCompletedCallback(Action<object, ICommandBase> callback)
    {
      lock (m_commandCompletedCallbacks)
      {
        m_commandCompletedCallbacks.Remove(callback);
      }
    }

    /// <summary>
    /// Completed and cancelled callbacks get the context object as their first argument; started
    /// and progress callbacks do not.
    /// </summary>
    internal void FireCommandCompleted(ICommandBase command)
    {
      lock (m_commandCompletedCallbacks)
      {
        foreach (var callback in m_commandCompletedCallbacks)
        {
          callback(Context, command);
        }
      }
    }

    internal void AddCommandStartedCallback(Action<ICommandBase> callback)
    {
      lock (m_commandStartedCallbacks)
      {
        m_commandStartedCallbacks.Add(callback);
      }
    }

    internal void RemoveCommandStartedCallback(Action<ICommandBase> callback)
    {
      lock (m_commandStartedCallbacks)
      {
        m_commandStartedCallbacks.Remove(callback);
      }
    }

    internal void FireCommandStarted(ICommandBase command)
    {
      lock (m_commandStartedCallbacks)
      {
        foreach (var callback in m_commandStartedCallbacks)
        {
          callback(command);
        }
      }
    }

    internal void AddCommandCancelledCallback(Action<object, ICommandBase> callback)
    {
      lock (m_commandCancelledCallbacks)
      {
        m_commandCancelledCallbacks.Add(callback);
      }
    }

    internal void RemoveCommandCancelledCallback(Action<object, ICommandBase> callback)
    {
      lock (m_commandCancelledCallbacks)
      {
        m_commandCancelledCallbacks.Remove(callback);
      }
    }

    /// <summary>
    /// Service fires this only for commands removed before they started.
    /// </summary>
    internal void FireCommandCancelled(ICommandBase command)
    {
      lock (m_commandCancelledCallbacks)
      {
        foreach (var callback in m_commandCancelledCallbacks)
        {
          callback(Context, command);
        }
      }
    }
  }
}
