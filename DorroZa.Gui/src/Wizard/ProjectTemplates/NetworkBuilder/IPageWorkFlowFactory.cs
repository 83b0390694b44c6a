/*
 * Creates the network builder wizard workflow, with no guard.
 */
namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder
{
    public interface IPageWorkFlowFactory
    {
        IPageWorkFlow Create();
    }
}
