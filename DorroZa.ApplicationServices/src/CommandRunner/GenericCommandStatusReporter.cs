/*
 * Adapts a progress callback to ICommandStatusReporter, passing each percent and status straight
 * through to it.
 */
using System;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.CommandRunner
{
  public class GenericCommandStatusReporter : ICommandStatusReporter
  {
    private readonly Action<int, string> m_callback;

    public GenericCommandStatusReporter(Action<int, string> callback)
    {
      m_callback = callback;
    }

    public void ReportProgress(int percent, string status)
    {
      m_callback(percent, status);
    }
  }
}
