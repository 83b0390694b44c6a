/*
 * Opens a file through the shell and gets the description of its file type.
 */
namespace DorroZa.Common
{
	public interface IShellOperations
	{
		void OpenFile(string path);
		string GetFileTypeDescription(string path);
	}
}
