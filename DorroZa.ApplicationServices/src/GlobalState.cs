/*
 * Holds the currently open project and two application-wide notifications: assigning
 * CurrentlyOpenProject raises CurrentlyOpenProjectChanged, and RaiseSaveAuxiliaryDataRequested
 * fires SaveAuxiliaryDataRequested.
 */
using System;
using DorroZa.Models;

namespace DorroZa.ApplicationServices
{
    public class GlobalState : IGlobalState
    {
        private IProject m_currentlyOpenProject;

        public IProject CurrentlyOpenProject
        {
            get { return m_currentlyOpenProject; }
            set
            {
                m_currentlyOpenProject = value;
                // Raised after the field is stored, on every assignment, even of the same project
                // or of null.
                if (CurrentlyOpenProjectChanged != null) CurrentlyOpenProjectChanged(value);
            }
        }

        public event Action<IProject> CurrentlyOpenProjectChanged;

        public event Action SaveAuxiliaryDataRequested;

        public void RaiseSaveAuxiliaryDataRequested()
        {
            if (SaveAuxiliaryDataRequested != null) SaveAuxiliaryDataRequested();
        }
    }
}
