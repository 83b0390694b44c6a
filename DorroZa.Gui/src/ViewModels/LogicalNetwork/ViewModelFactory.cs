/*
 * Creates logical network view models from the services given once at construction. The
 * constructor checks every dependency for null, so a missing service fails when the factory is
 * built rather than when Create is first called. Each call to Create passes the same services to a
 * new view model, which builds its own graph, layout engine and explorer.
 */
using System;
using DorroZa.ApplicationServices;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
	public class ViewModelFactory : IViewModelFactory
	{
		private readonly IGraphFactory m_graphFactory;
		private readonly ILogicCoreFactory m_logicCoreFactory;
		private readonly IGlobalState m_globalState;
		private readonly ILayerViewModelFactory m_layerViewModelFactory;
		private readonly ISelectionService m_selectionService;
		private readonly Explorer.IViewModelFactory m_explorerViewModelFactory;
		private readonly IDialogService m_dialogService;

		/// <summary>
		/// All seven services are stored and handed on unchanged, so every view model this factory
		/// makes shares them.
		/// </summary>
		public ViewModelFactory(IGraphFactory graphFactory, ILogicCoreFactory logicCoreFactory, IGlobalState globalState, ILayerViewModelFactory layerViewModelFactory, ISelectionService selectionService, Explorer.IViewModelFactory explorerViewModelFactory, IDialogService dialogService)
		{
			if (graphFactory == null) throw new ArgumentNullException(nameof(graphFactory));
			if (logicCoreFactory == null) throw new ArgumentNullException(nameof(logicCoreFactory));
			if (globalState == null) throw new ArgumentNullException(nameof(globalState));
			if (layerViewModelFactory == null) throw new ArgumentNullException(nameof(layerViewModelFactory));
			if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
			if (explorerViewModelFactory == null) throw new ArgumentNullException(nameof(explorerViewModelFactory));
			if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));

			m_graphFactory = graphFactory;
			m_logicCoreFactory = logicCoreFactory;
			m_globalState = globalState;
			m_layerViewModelFactory = layerViewModelFactory;
			m_selectionService = selectionService;
			m_explorerViewModelFactory = explorerViewModelFactory;
			m_dialogService = dialogService;
		}

		/// <summary>
		/// Each view model subscribes to the global state's project changes when built, so every
		/// call adds another listener.
		/// </summary>
		public IViewModel Create()
		{
			return new ViewModel(m_graphFactory, m_logicCoreFactory, m_globalState, m_layerViewModelFactory, m_selectionService, m_explorerViewModelFactory, m_dialogService);
		}
	}
}
