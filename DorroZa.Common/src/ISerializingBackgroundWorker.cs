/*
 * A disposable background worker that takes queued actions through Add.
 */
using System;

namespace DorroZa.Common
{
	public interface ISerializingBackgroundWorker : IDisposable
	{
		void Add(Action task);
	}
}
