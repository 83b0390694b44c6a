/*
 * Creates the template export wizard workflow, guarded by CanCreate.
 */
namespace DorroZa.Gui.Wizard.ProjectTemplates.Export
{
    public interface IPageWorkFlowFactory
    {
        IPageWorkFlow Create();
        bool CanCreate { get; }
    }
}
