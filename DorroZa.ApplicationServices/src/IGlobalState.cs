/*
 * Declares the currently open project with a change event, which TemperatureService uses to reset
 * its cache, plus an event for requests to save auxiliary data.
 */
using System;
using DorroZa.Models;

namespace DorroZa.ApplicationServices
{
    public interface IGlobalState
    {
        IProject CurrentlyOpenProject { get; set; }
        event Action<IProject> CurrentlyOpenProjectChanged;
        event Action SaveAuxiliaryDataRequested;
        void RaiseSaveAuxiliaryDataRequested();
    }
}
