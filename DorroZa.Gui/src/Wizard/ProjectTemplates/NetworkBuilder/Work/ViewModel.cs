/*
 * Starts the network build when the page appears, with AllowStepPage off and IsBusy on while it
 * runs. Messages are fed into Status and the log, then the finished task is stored in the shared
 * context and the wizard advances.
 */
using System;
using DorroZa.Gui.Messages;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.Work
{
  public class ViewModel : PageViewModelBase
  {
    private readonly WorkFlowContext m_workFlowContext;

    public ViewModel(WorkFlowContext workFlowContext)
    {
      if (workFlowContext == null)
        throw new ArgumentNullException(nameof(workFlowContext));

      m_workFlowContext = workFlowContext;
    }

    string _status;
    public string Status
    {
      set
      {
        if (String.Equals(_status, value, StringComparison.Ordinal))
          return;

        _status = value;
        RaisePropertyChanged(nameof(Status));
      }
      get { return _status; }
    }

    public override void OnPageShown()
    {
      AllowStepPage = false;
      IsBusy = true;
      m_workFlowContext.NetworkBuilderService.ApplyAsync(m_workFlowContext.ApplicationSettings.DefaultProjectSettings.SnmpReadCommunity, m_workFlowContext.SelectedNetworkInterface, m_workFlowContext.ProjectTemplate, OnApplyCallback, System.Threading.CancellationToken.None)
                     .ContinueWith(applyTask =>
                     {
                       AllowStepPage = true;
                       IsBusy = false;
                       // The task is stored whether it succeeded or faulted, and before StepPage,
                       // so the result page finds it set and checks its Exception before its
                       // Result.
                       m_workFlowContext.Results = applyTask;
                       m_workFlowContext.WorkFlow.StepPage();
                     }, m_workFlowContext.UIThreadSynchronizer.UITaskScheduler);

    }

    /// <summary>
    /// Logs each message at debug level before posting it as the new Status.
    /// </summary>
    void OnApplyCallback(string message)
    {
      m_workFlowContext.Log.Debug(message);
      m_workFlowContext.UIThreadSynchronizer.CallAsync(() => { Status = message; }, false);
    }
  }
}
