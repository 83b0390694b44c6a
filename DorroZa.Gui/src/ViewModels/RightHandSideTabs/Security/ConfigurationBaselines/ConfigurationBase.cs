/*
 * Wraps a configuration record as a view model whose identifier and description both show the
 * record's Label, behind an abstract base that other baseline entries can implement.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    public abstract class ConfigurationBase : WeViewModelBase
    {
        public abstract string Id { get; }
        public abstract string Description { get; }
    }

    public class Configuration : ConfigurationBase
    {
        private readonly ConfigurationInfo m_configurationInfo;

        public Configuration(ConfigurationInfo configurationInfo)
        {
            if (configurationInfo == null) throw new ArgumentNullException(nameof(configurationInfo));
            m_configurationInfo = configurationInfo;
        }

        public override string Description => m_configurationInfo.Label;
        /// <summary>
        /// Id repeats Label, so two records with the same Label get the same Id.
        /// </summary>
        public override string Id => m_configurationInfo.Label;
    }
}
