/*
 * Base view model for wizard pages, with two flags, AllowStepPage and IsBusy, that only subclasses
 * can set. Each setter ignores an unchanged value; otherwise it raises PropertyChanged for
 * bindings and a plain event that the page workflow relays. The page hooks are empty defaults.
 */
using System;
using DorroZa.Gui.ViewModels;

namespace DorroZa.Gui.Wizard
{
	public abstract class PageViewModelBase : ValidatingViewModelBase, IPageViewModel
	{
		private bool m_allowStepPage;
		private bool m_isBusy;

		public bool AllowStepPage
		{
			get { return m_allowStepPage; }
			protected set
			{
				if (m_allowStepPage != value)
				{
					m_allowStepPage = value;
					RaisePropertyChanged(nameof(AllowStepPage));
					AllowStepPageChanged?.Invoke();
				}
			}
		}
		public event Action AllowStepPageChanged;

		public bool IsBusy
		{
			get { return m_isBusy; }
			protected set
			{
				if (m_isBusy != value)
				{
					m_isBusy = value;
					RaisePropertyChanged(nameof(IsBusy));
					IsBusyChanged?.Invoke();
				}
			}
		}
		public event Action IsBusyChanged;

		public virtual void OnPageShown()
		{
		}

		public virtual void OnPageHidden()
		{
		}

		public virtual void OnHiding(HidingEvent @event)
		{
		}

		protected override void InitalizeValidationRules(IValidationRuleRegistrar registrar)
		{
		}
	}
}
