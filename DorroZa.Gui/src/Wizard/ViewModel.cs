/*
 * Turns a page workflow into dialog commands and bindable properties for the wizard window. Before
 * the last page, Cancel and Next are shown; on the last page only Close is shown, and all are
 * disabled while the workflow is busy. Each workflow event re-evaluates the commands and raises
 * change notifications for all properties, so bindings such as IsBusy and PageNumber refresh.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;

namespace DorroZa.Gui.Wizard
{
  public class ViewModel : ViewModels.Dialogs.DialogViewModelBase, IViewModel
  {
    private readonly IPageWorkFlow m_workFlow;

    public ViewModel(IPageWorkFlow workFlow)
    {
      if (workFlow == null)
        throw new ArgumentNullException(nameof(workFlow));

      m_workFlow = workFlow;
      Cancel = new RelayCommand(DoCancelViaButton, CanCancelViaButton);
      Next = new RelayCommand(DoNext, CanNext);
      Close = new RelayCommand(DoCloseViaButton, CanCloseViaButton);
      m_workFlow.IsBusyChanged += () =>
      {
        ((RelayCommand)Close).RaiseCanExecuteChanged();
        ((RelayCommand)Next).RaiseCanExecuteChanged();
        ((RelayCommand)Close).RaiseCanExecuteChanged();
        RaiseAllPropertiesChanged();
      };
      m_workFlow.CurrentPageChanged += (page) =>
      {
        // The page change goes to the view first, which swaps the displayed page; command states
        // and properties are refreshed afterwards.
        CurrentPageChanged?.Invoke(page);
        ((RelayCommand)Cancel).RaiseCanExecuteChanged();
        ((RelayCommand)Next).RaiseCanExecuteChanged();
        ((RelayCommand)Close).RaiseCanExecuteChanged();
        RaiseAllPropertiesChanged();
      };
      m_workFlow.CanStepPageChanged += () =>
      {
        ((RelayCommand)Cancel).RaiseCanExecuteChanged();
        ((RelayCommand)Next).RaiseCanExecuteChanged();
        ((RelayCommand)Close).RaiseCanExecuteChanged();
        RaiseAllPropertiesChanged();
      };
    }

    /// <summary>
    /// Exactly one of Close and Cancel is visible at a time, so this reduces to the workflow not
    /// being busy.
    /// </summary>
    public override bool CanClose => CanCloseViaButton() || CanCancelViaButton();

    public override void DidClose()
    {
      // The current page's OnHide is called only when the dialog closes on the last page;
      // cancelling earlier skips it.
      if (m_workFlow.NextPage == null)
        m_workFlow.CurrentPage.OnHide();
    }

    void DoCloseViaButton()
    {
      CloseDialogWithResult.Execute(true);
    }

    bool CanCloseViaButton()
    {
      return IsCloseVisible && !m_workFlow.IsBusy;
    }

    bool CanNext()
    {
      return IsNextVisible && m_workFlow.CanStepPage && !m_workFlow.IsBusy;
    }

    void DoNext()
    {
      m_workFlow.StepPage();
    }

    bool CanCancelViaButton()
    {
      return IsCancelVisible && !m_workFlow.IsBusy;
    }

    void DoCancelViaButton()
    {
      CloseDialogWithResult.Execute(false);
    }

    public event Action<IPage> CurrentPageChanged;
    public bool IsCancelVisible => m_workFlow.NextPage != null;
    public bool IsNextVisible => m_workFlow.NextPage != null;
    public bool IsCloseVisible => m_workFlow.NextPage == null;

    public bool IsBusy => m_workFlow.IsBusy;
    public ICommand Cancel { get; }
    public ICommand Next { get; }
    public ICommand Close { get; }
    public IPage CurrentPage => m_workFlow.CurrentPage;
    /// <summary>
    /// CurrentPageIndex is zero-based, so index 2 shows as page 3.
    /// </summary>
    public int PageNumber => m_workFlow.CurrentPageIndex + 1;
    public int TotalPageCount => m_workFlow.TotalPageCount;
    public string Title => m_workFlow.Title;
  }
}
