/*
 * Represents one vendor device in the password tab. It holds the device's identity, a settable
 * password, a PasswordStrength reading, a PasswordChanged event, and dirty and validity flags.
 */
using System;
using System.Net;
using GalaSoft.MvvmLight;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password
{
    public interface IDevice
    {
        IVendorDeviceNode Model { get; }

        string Hostname { get; }

        string Location { get; }

        IPAddress IPAddress { get; }

        string Password { get; set; }

        PasswordStrength PasswordStrength { get; }

        event Action PasswordChanged;

        bool IsDirty { get; }

        bool IsValidPassword { get; }
    }
}
