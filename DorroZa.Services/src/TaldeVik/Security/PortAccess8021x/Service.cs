/*
 * Reads and writes a device's 802.1x port access settings by running interpreter commands and
 * mapping between the service model and the command DTOs. Each type has two Convert overloads with
 * the same name, one per direction, and the parameter type picks between them. SetSettings maps
 * the model down before the command runs, and GetSettings maps the command result up. On reading,
 * only RADIUS servers and groups are kept from the remote authentication configuration.
 */
using System;
using System.Linq;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x;
using DorroZa.Services.Cli;
using Port = DorroZa.Services.TaldeVik.Security.PortAccess8021x.Port;

namespace DorroZa.Services.TaldeVik.Security.PortAccess8021x;

/// <summary>
/// Service for managing port access 802.1x settings.
/// </summary>
public class Service : IService
{
    /// <summary>
    /// The only collaborator, set once in the constructor, and every device access in this class
    /// goes through it.
    /// </summary>
    private readonly IInterpreterService m_interpreterService;

    /// <summary>
    /// Initializes a new instance of the <see cref="Service"/> class.
    /// </summary>
    /// <param name="interpreterService">The interpreter service.</param>
    public Service(IInterpreterService interpreterService)
    {
        // Rejecting null here means later Execute calls cannot fail for want of an interpreter.
        if (interpreterService == null)
        {
            throw new ArgumentNullException("interpreterService");
        }

        m_interpreterService = interpreterService;
    }

    /// <summary>
    /// Sets the port access 802.1x settings.
    /// </summary>
    /// <param name="deviceReference">The device reference.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="settings">The port access 802.1x settings to be applied.</param>
    public void SetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken, Settings settings)
    {
        // The conversion runs inside the command factory lambda, so it happens when the
        // interpreter calls that factory, not before Execute is entered.
        m_interpreterService.Execute(deviceReference, cancellationToken, () => new SetPortAccess8021xSettings(Convert(settings)));
    }

    /// <summary>
    /// Gets the port access 802.1x settings.
    /// </summary>
    /// <param name="deviceReference">The device reference.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The port access 802.1x settings.</returns>
    public Settings GetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken)
    {
        // Execute returns the command's DTO settings, and overload resolution sends them to the
        // DTO-to-model Convert.
        return Convert(m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetPortAccess8021xSettings()));
    }

    /// <summary>
    /// Builds a new dictionary with the same VLAN keys and converts each value. A null
    /// RadiusSettings or VlanSettings on the DTO throws here.
    /// </summary>
    private Settings Convert(DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x.Settings dto) => 
        new() 
        { 
            RadiusSettings = Convert(dto.RadiusSettings), 
            VlanSettings = dto.VlanSettings.ToDictionary(kvp => kvp.Key, kvp => Convert(kvp.Value))
        };

    /// <summary>
    /// Mirrors the overload above for the write direction and builds a fresh DTO graph.
    /// </summary>
    private DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x.Settings Convert(Settings dto) =>
        new()
        {
            RadiusSettings = Convert(dto.RadiusSettings),
            VlanSettings = dto.VlanSettings.ToDictionary(kvp => kvp.Key, kvp => Convert(kvp.Value))
        };

    /// <summary>
    /// ExclusionPorts always becomes a new list, so a VLAN with no exclusion ports gets an empty
    /// list rather than null.
    /// </summary>
    private VlanSettings Convert(DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x.VlanSettings dto) =>
        new()
        {
            Is8021xEnabled = dto.Is8021xEnabled,
            ExclusionPorts = dto.ExclusionPorts.Select(Convert).ToList()
        };

    private DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x.VlanSettings Convert(VlanSettings dto) =>
        new()
        {
            Is8021xEnabled = dto.Is8021xEnabled,
            ExclusionPorts = dto.ExclusionPorts.Select(Convert).ToList()
        };

    /// <summary>
    /// Copies the name and both flags field by field, and the reverse overload below does the same.
    /// </summary>
    private Port Convert(DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x.Port dto) =>
        new()
        {
            PortName = dto.PortName,
            IsAvailable = dto.IsAvailable,
            IsExcluded = dto.IsExcluded
        };

    private DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x.Port Convert(Port dto) =>
        new()
        {
            PortName = dto.PortName,
            IsAvailable = dto.IsAvailable,
            IsExcluded = dto.IsExcluded
        };

    /// <summary>
    /// OfType keeps only RADIUS entries. For example, a configuration holding two RADIUS servers
    /// and one server of another kind yields a RadiusServers list of two.
    /// </summary>
    private RadiusSettings Convert(DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.Configuration dto) =>
        new()
        {
            RadiusServers = dto.Servers.OfType<DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.RadiusServer>().Select(Convert).ToList(),
            RadiusServerGroups = dto.ServerGroups.OfType<DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.RadiusServerGroup>().Select(Convert).ToList()
        };

    /// <summary>
    /// Each converted RADIUS server or group is cast to the base Server or ServerGroup element type
    /// that the configuration lists use.
    /// </summary>
    private DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.Configuration Convert(RadiusSettings dto) =>
        new()
        {
            Servers = dto.RadiusServers.Select(Convert).Cast<DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.Server>().ToList(),
            ServerGroups = dto.RadiusServerGroups.Select(Convert).Cast<DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.ServerGroup>().ToList()
        };

    /// <summary>
    /// Copies the id, description and usage flag from the shared entry fields along with the
    /// address, port and password.
    /// </summary>
    private RadiusServer Convert(DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.RadiusServer dto) => 
        new()
        { 
            Id = dto.Id,
            Address = dto.Address,
            Description = dto.Description,
            Port = dto.Port,
            Password = dto.Password,
            UseForAuthentication = dto.UseForAuthentication
        };

    private DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.RadiusServer Convert(RadiusServer dto) =>
        new()
        {
            Id = dto.Id,
            Address = dto.Address,
            Description = dto.Description,
            Port = dto.Port,
            Password = dto.Password,
            UseForAuthentication = dto.UseForAuthentication
        };

    /// <summary>
    /// A group's servers go through the same RADIUS server overload as top-level servers, so each
    /// group gets its own new server objects.
    /// </summary>
    private RadiusServerGroup Convert(DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.RadiusServerGroup dto) =>
        new()
        {
            Id = dto.Id,
            Description = dto.Description,
            Servers = dto.Servers.Select(Convert).ToList(),
            UseForAuthentication = dto.UseForAuthentication
        };

    private DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.RadiusServerGroup Convert(RadiusServerGroup dto) =>
        new()
        {
            Id = dto.Id,
            Description = dto.Description,
            Servers = dto.Servers.Select(Convert).ToList(),
            UseForAuthentication = dto.UseForAuthentication
        };
}
