// Stands in for the MvvmDialogs library: DorroZa.Gui names its namespace in one using and calls nothing of it.
// A namespace reaches another assembly only through a type in it, hence the one empty internal class.
namespace MvvmDialogs
{
    internal static class NamespaceAnchor { }
}
