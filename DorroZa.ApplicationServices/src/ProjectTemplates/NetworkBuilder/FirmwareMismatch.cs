using System;
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Models.ProjectTemplates;
using Version = DorroZa.Common.Version;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder
{
    /// <summary>
    ///     Describes a firmware mismatch.
    /// </summary>
    public class FirmwareMismatch
    {
        /// <summary>
        ///     Creates an instance of the
        ///     <see cref="FirmwareMismatch" /> class.
        /// </summary>
        /// <param name="wantedVersion">The version wanted.</param>
        /// <param name="actualVersion">The actual version.</param>
        /// <exception cref="ArgumentNullException">
        ///     wantedVersion is null/  actualVersion is
        ///     null.
        /// </exception>
        public FirmwareMismatch(Version wantedVersion, Version actualVersion)
        {
            // Both versions are required so that consumers can compare wanted and actual without
            // null checks.
            if (wantedVersion == null) throw new ArgumentNullException("wantedVersion");
            if (actualVersion == null) throw new ArgumentNullException("actualVersion");

            WantedVersion = wantedVersion;
            ActualVersion = actualVersion;
        }

        /// <summary>
        ///     Get the wanted version.
        /// </summary>
        public Version WantedVersion { get; }

        /// <summary>
        ///     Get the actual version.
        /// </summary>
        public Version ActualVersion { get; }
    }

    /// <summary>
    ///     Describes a firmware mismatch exception.
    /// </summary>
    public class FirmwareMismatchException : Exception
    {
        /// <summary>
        ///     Creates an instance of the
        ///     <see cref="FirmwareMismatchException" />
        ///     class.
        /// </summary>
        /// <param name="mismatches">Devices with firmware mismatch.</param>
        public FirmwareMismatchException(IDictionary<IDevice, FirmwareMismatch> mismatches)
        {
            // The dictionary is stored as given, with no null check and no copy, so later changes
            // by the caller are visible through Mismatches.
            Mismatches = mismatches;
        }

        /// <summary>
        ///     Get the devices with firmware mismatches.
        /// </summary>
        public IDictionary<IDevice, FirmwareMismatch> Mismatches { get; }
    }
}
