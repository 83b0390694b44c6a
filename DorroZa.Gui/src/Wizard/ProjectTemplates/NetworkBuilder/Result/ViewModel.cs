/*
 * Shows the outcome of the build task that the work page stored in the shared context. A faulted
 * build becomes a failure message, with firmware mismatches listed per device. A successful build
 * either reports success directly or, when final operator instructions exist, first runs
 * verification and shows its messages. Leaving the page after success opens the built project and
 * requests a pan to its nodes.
 */
using System;
using System.Linq;
using DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder;
using DorroZa.Common;
using DorroZa.Gui.Messages;
using DorroZa.Models.ProjectTemplates;


namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.Result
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
      get { return _status; }
      set
      {
        if (String.Equals(_status, value, StringComparison.Ordinal))
          return;

        _status = value;
        RaisePropertyChanged(nameof(Status));
      }
    }

    public override void OnPageShown()
    {
      // Results must already have been set by the work page. Checking Exception first avoids
      // reading Result on a faulted task, which would throw.
      if (m_workFlowContext.Results.Exception != null)
      {
        FirmwareMismatchException firmwareMismatchException = m_workFlowContext.Results.Exception.UnpackSingleAggregatedOrSelf() as FirmwareMismatchException;
        if (firmwareMismatchException != null)
        {
          // Each mismatch starts a new line with " ● ", so two mismatches give the heading
          // followed by two bulleted lines.
          string mismatches = "\r\n ● " + string.Join("\r\n ● ", firmwareMismatchException.Mismatches.Select(FormatMismatch));
          Status = "Failure (firmware mismatch):" + mismatches;
        }
        else
        {
          Status = string.Format("Failure: {0}", m_workFlowContext.Results.Exception.UnpackSingleAggregatedOrSelf().Message);
        }
      }
      else
      {
        if (m_workFlowContext.Results.Result.FinalOperatorInstructions.Any())
        {
          // IsBusy stays true until verification finishes. The continuation runs on the UI task
          // scheduler, so IsBusy and Status are set on the UI thread.
          IsBusy = true;
          m_workFlowContext.VerificationService.VerifyAsync(m_workFlowContext.Results.Result.Project, m_workFlowContext.Results.Result.MatchResult, m_workFlowContext.ApplicationSettings.DefaultProjectSettings.SnmpReadCommunity, OnCallback, System.Threading.CancellationToken.None)
                         .ContinueWith(verifyTask =>
                         {
                           IsBusy = false;
                           // Reading Result rethrows if verification faulted, so a fault is reported instead.
                           if (verifyTask.IsFaulted)
                             Status = string.Format("Failure: {0}", verifyTask.Exception.UnpackSingleAggregatedOrSelf().Message);
                           else
                             Status = verifyTask.Result;
                         }, m_workFlowContext.UIThreadSynchronizer.UITaskScheduler);
        }
        else
        {
          Status = "Status: Success";
        }
      }
    }

    /// <summary>
    /// Hostname sw1, location lab, model M and wanted version 2.0 give "Adjust firmware on device
    /// sw1@lab (M) to 2.0".
    /// </summary>
    string FormatMismatch(System.Collections.Generic.KeyValuePair<IDevice, FirmwareMismatch> kvp)
    {
      return string.Format("Adjust firmware on device {0}@{1} ({2}) to {3}", kvp.Key.Description.Hostname, kvp.Key.Description.Location, kvp.Key.Description.Model, kvp.Value.WantedVersion);
    }

    /// <summary>
    /// Message callback for VerifyAsync; each message goes through the UI thread synchronizer's
    /// CallAsync to become the new Status.
    /// </summary>
    void OnCallback(string message)
    {
      m_workFlowContext.UIThreadSynchronizer.CallAsync(() => { Status = message; }, false);
    }

    /// <summary>
    /// Nothing is opened after a failed build, since reading Result on a faulted task would throw.
    /// </summary>
    public override void OnPageHidden()
    {
      if (m_workFlowContext.Results.Exception == null)
      {
        m_workFlowContext.StandardOperations.Open(m_workFlowContext.Results.Result.Project);
        m_workFlowContext.Messenger.Send(new PanToNodesRequestMessage(m_workFlowContext.Results.Result.Project.PhysicalNetwork.Nodes));
      }
    }
  }
}
