/*
 * Describes one editable setting: its id, name, description and Type, and an untyped Value with a
 * ParsedValue read-back. It also carries validity and a validation message, a set flag, a
 * router-switches-only flag and Reset.
 */
using System;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface ISettingViewModel
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        Type Type { get; }
        bool IsSet { get; set; }
        object Value { get; set; }
        object ParsedValue { get; }
        string ValidationMessage { get; }
        bool RouterSwitchesOnly { get; }
        bool IsValid { get; }

        void Reset();
    }
}
