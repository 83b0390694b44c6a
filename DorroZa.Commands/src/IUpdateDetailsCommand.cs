/*
 * A command that exposes its outcome as an AddOrUpdateNodeResult.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands
{
    public interface IUpdateDetailsCommand : ICommand
    {
        AddOrUpdateNodeResult Result { get; }
    }
}
