// The GUI's issue list (010 ViewModels/Common/Issue.cs) imports this namespace; no fix type is
// declared in it yet.
namespace DorroZa.Commands.IssueFixes
{
}
