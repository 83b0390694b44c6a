/*
 * Receives progress reports, each a percentage paired with a status text.
 */
namespace DorroZa.Common
{
	public interface ICommandStatusReporter
	{
		void ReportProgress(int percent, string status);
	}
}
