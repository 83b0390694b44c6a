/*
 * Moves router authentication settings between the service model and the CLI command DTOs.
 * GetSettings runs GetRouterSettings and maps the DTO to the model, and SetSettings maps the model
 * to a DTO and runs SetRouterSettings. The two Convert overloads mirror each other, so a read
 * followed by a write keeps MD5 key ids and keys and plain-text secrets unchanged. Interface keys
 * are copied as they are in both directions.
 */
using System;
using System.Linq;
using System.Threading;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Services.Cli;
using Dto = DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Services.TaldeVik.Security.Hardening.Routing
{
    /// <summary>
    /// Reads and writes OSPF and RIP authentication through the CLI.
    /// </summary>
    public class RouterDeviceService : IRouterDeviceService
    {
        private readonly IInterpreterService m_interpreterService;

        public RouterDeviceService(IInterpreterService interpreterService)
        {
            if (interpreterService == null)
            {
                throw new ArgumentNullException(nameof(interpreterService));
            }

            m_interpreterService = interpreterService;
        }

        /// <summary>
        /// All ports of the device are read (no port set is given to the command).
        /// </summary>
        public RouterSettings GetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            var dto = m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetRouterSettings(null));
            // Both protocols are always filled in, and the enabled flags and per-interface maps
            // copy across one to one.
            return new RouterSettings
            {
                OspfSettings = new OspfSettings
                {
                    IsEnabled = dto.OspfSettings.IsEnabled,
                    AuthSettingsPerInterface = dto.OspfSettings.AuthSettingsPerInterface.ToDictionary(kvp => kvp.Key, kvp => Convert(kvp.Value))
                },
                RipSettings = new RipSettings
                {
                    IsEnabled = dto.RipSettings.IsEnabled,
                    AuthSettingsPerInterface = dto.RipSettings.AuthSettingsPerInterface.ToDictionary(kvp => kvp.Key, kvp => Convert(kvp.Value))
                }
            };
        }

        /// <summary>
        /// The whole settings object is sent in one command, covering OSPF and RIP together.
        /// </summary>
        public void SetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken, RouterSettings routerSettings)
        {
            var dto = new Dto.RouterSettings
            {
                OspfSettings = new Dto.OspfSettings
                {
                    IsEnabled = routerSettings.OspfSettings.IsEnabled,
                    AuthSettingsPerInterface = routerSettings.OspfSettings.AuthSettingsPerInterface.ToDictionary(kvp => kvp.Key, kvp => Convert(kvp.Value))
                },
                RipSettings = new Dto.RipSettings
                {
                    IsEnabled = routerSettings.RipSettings.IsEnabled,
                    AuthSettingsPerInterface = routerSettings.RipSettings.AuthSettingsPerInterface.ToDictionary(kvp => kvp.Key, kvp => Convert(kvp.Value))
                }
            };
            // The DTO is fully built before Execute, so a settings object lacking its OSPF or RIP
            // part throws before any command is sent.
            m_interpreterService.Execute(deviceReference, cancellationToken, () => new SetRouterSettings(dto));
        }

        /// <summary>
        /// Maps each DTO subtype to the model type of the same kind; any other type, and null,
        /// becomes no authentication.
        /// </summary>
        private static RouterAuthentication Convert(Dto.RouterAuthentication dto)
        {
            switch (dto)
            {
                case Dto.Md5RouterAuthentication md5:
                    return new Md5RouterAuthentication { KeyId = md5.KeyId, Key = md5.Key };
                case Dto.PlainTextRouterAuthentication plainText:
                    return new PlainTextRouterAuthentication { Secret = plainText.Secret };
                default:
                    return new NoRouterAthentication();
            }
        }

        /// <summary>
        /// Mirror of the conversion above, used on the write path; null and unknown types become
        /// the DTO's no-authentication value.
        /// </summary>
        private static Dto.RouterAuthentication Convert(RouterAuthentication authentication)
        {
            switch (authentication)
            {
                case Md5RouterAuthentication md5:
                    return new Dto.Md5RouterAuthentication { KeyId = md5.KeyId, Key = md5.Key };
                case PlainTextRouterAuthentication plainText:
                    return new Dto.PlainTextRouterAuthentication { Secret = plainText.Secret };
                default:
                    return new Dto.NoRouterAthentication();
            }
        }
    }
}
