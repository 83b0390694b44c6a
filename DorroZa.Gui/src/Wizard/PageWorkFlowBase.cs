/*
 * Moves a wizard through an array of pages by index. Only the current page's view model is
 * subscribed: its AllowStepPage and IsBusy changes are relayed as CanStepPageChanged and
 * IsBusyChanged. Each page change hides and unsubscribes the old page, then subscribes and shows
 * the new one. StepPage first asks the current view model, through OnHiding, whether the step is
 * cancelled.
 */
using System;

namespace DorroZa.Gui.Wizard
{
	public abstract class PageWorkFlowBase : IPageWorkFlow
	{
		private int m_currentPageIndex;
		private IPage[] m_pages;

		public abstract string Title { get; }

		/// <summary>
		/// Assigning pages hides the old current page, resets to index 0 and shows the first new
		/// page. Assigning null only hides and unsubscribes the old page.
		/// </summary>
		protected IPage[] Pages
		{
			get { return m_pages; }
			set
			{
				OnBeforeChangingPage();
				m_currentPageIndex = 0;
				m_pages = value;
				OnAfterChangingPage();
			}
		}

		private void OnAfterChangingPage()
		{
			if (m_pages == null) return;

			m_pages[m_currentPageIndex].ViewModel.AllowStepPageChanged += OnAllowStepPageChanged;
			m_pages[m_currentPageIndex].ViewModel.IsBusyChanged += OnIsBusyChanged;
			m_pages[m_currentPageIndex].OnShow();
		}

		private void OnBeforeChangingPage()
		{
			if (m_pages == null) return;

			m_pages[m_currentPageIndex].OnHide();
			m_pages[m_currentPageIndex].ViewModel.AllowStepPageChanged -= OnAllowStepPageChanged;
			m_pages[m_currentPageIndex].ViewModel.IsBusyChanged -= OnIsBusyChanged;
		}

		private void OnAllowStepPageChanged()
		{
			CanStepPageChanged?.Invoke();
		}

		private void OnIsBusyChanged()
		{
			IsBusyChanged?.Invoke();
		}

		public IPage CurrentPage => Pages[m_currentPageIndex];
		public event Action<IPage> CurrentPageChanged;

		/// <summary>
		/// Null on the last page: with 3 pages at index 2, 3 &lt; 3 fails.
		/// </summary>
		public IPage NextPage => m_currentPageIndex + 1 < TotalPageCount ? Pages[m_currentPageIndex + 1] : null;
		public int TotalPageCount => Pages.Length;
		public int CurrentPageIndex => m_currentPageIndex;

		public void StepPage()
		{
			if (StepIsCancelled()) return;

			OnBeforeChangingPage();
			m_currentPageIndex++;
			OnAfterChangingPage();
			CurrentPageChanged?.Invoke(CurrentPage);
			// Raised after every step, because IsBusy now reads the new page's view model.
			IsBusyChanged?.Invoke();
		}

		public bool CanStepPage => CurrentPage.ViewModel.AllowStepPage;
		public event Action CanStepPageChanged;

		public bool IsBusy => CurrentPage.ViewModel.IsBusy;
		public event Action IsBusyChanged;

		private bool StepIsCancelled()
		{
			HidingEvent @event = new HidingEvent();
			CurrentPage.ViewModel.OnHiding(@event);
			return @event.IsCancelled;
		}
	}

}
