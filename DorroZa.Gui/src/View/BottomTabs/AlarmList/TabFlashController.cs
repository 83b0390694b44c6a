/*
 * Flashes every registered docked tab when an alarm arrives with NewlyDetected status, and stops
 * all of them flashing when the open project changes. The constructor subscribes to the alarm
 * service and global state events. Tabs join and leave the shared list through Register and
 * Unregister. Both event handlers walk that same list: flashing is posted to the UI thread, while
 * stopping runs on whatever thread raises the project change.
 */
using System;
using System.Collections.Generic;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.Common;
using DorroZa.Gui.Controls;
using DorroZa.Models;

namespace DorroZa.Gui.View.BottomTabs.AlarmList
{
    public class TabFlashController : IDockTabItemFlashController
    {
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        /// <summary>
        /// Plain list with no duplicate check, so a tab registered twice is flashed twice and needs
        /// two Unregister calls to leave.
        /// </summary>
        private readonly IList<DockedTabItem> m_registeredTabItems = new List<DockedTabItem>();


        public TabFlashController(IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer, IGlobalState globalState)
        {
            if (alarmService == null) throw new ArgumentNullException("alarmService");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (globalState == null) throw new ArgumentNullException("globalState");

            m_uiThreadSynchronizer = uiThreadSynchronizer;
            alarmService.AlarmAdded += OnAlarmAdded;
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
        }

        public void Register(DockedTabItem tabItem)
        {
            m_registeredTabItems.Add(tabItem);
        }

        public void Unregister(DockedTabItem tabItem)
        {
            // Removes only the first matching entry; an unregistered tab is ignored.
            m_registeredTabItems.Remove(tabItem);
        }

        private void OnAlarmAdded(IAlarm alarm, AlarmStatus alarmStatus)
        {
            // Only newly detected alarms flash; alarms loaded with the project do not. The flash is
            // posted through the UI thread synchronizer instead of running on the raising thread.
            if (alarmStatus == AlarmStatus.NewlyDetected)
                m_uiThreadSynchronizer.CallAsync(FlashTabs, false);
        }

        private void FlashTabs()
        {
            foreach (var tabViewModel in m_registeredTabItems)
            {
                // Each tab decides for itself, through FlashIfNotSelected, whether to flash; the
                // command gets a null parameter.
                tabViewModel.FlashIfNotSelected.Execute(null);
            }
        }

        /// <summary>
        /// The new project is not inspected: any change stops every registered tab.
        /// </summary>
        private void OnProjectChanged(IProject obj)
        {
            foreach (var tabViewModel in m_registeredTabItems)
            {
                tabViewModel.StopFlashing.Execute(null);
            }
        }
    }
}
