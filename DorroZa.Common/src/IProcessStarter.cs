/*
 * Starts a process from a command and arguments, with optional stream redirection, a working
 * directory and a shell-execute choice.
 */
namespace DorroZa.Common
{
	public interface IProcessStarter
	{
		IProcess Start(string command, string arguments,
		               bool redirectStandardInput = false, bool redirectStandardOutput = false, bool redirectStandardError = false,
		               string workingDirectory = null,
		               bool? useShellExecute = null
			);
	}
}
