/*
 * A started, disposable process that exposes its standard output, exit code and Exited event.
 */
using System;
using System.IO;

namespace DorroZa.Common
{
	public interface IProcess : IDisposable
	{
		event EventHandler Exited;
		TextReader StandardOutput { get; }
		void WaitForExit();
		int ExitCode { get; }
	}
}
