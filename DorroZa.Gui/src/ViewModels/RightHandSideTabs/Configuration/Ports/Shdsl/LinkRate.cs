/*
 * Defines the base for the link-rate choices offered in the port editor and builds the two ordered
 * option lists a user picks from. Each choice converts to a services-side link rate through
 * Configuration and recognises a services-side value through Is. The view model uses these two
 * members to map a loaded configuration to a list entry, and a selected entry back to a
 * configuration. Every enumeration creates fresh instances, so callers must compare entries with
 * Equals, not by reference.
 */
using System.Collections.Generic;
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public abstract class LinkRate
    {
        public abstract DorroZa.Services.TaldeVik.Shdsl.LinkRate Configuration { get; }

        /// <summary>
        /// Returns whether the given services-side rate corresponds to this choice; the view model
        /// uses it to find the list entry that matches a stored configuration.
        /// </summary>
        public abstract bool Is(DorroZa.Services.TaldeVik.Shdsl.LinkRate linkRate);

        /// <summary>
        /// Yields AutoLinkRate first, then the 17 standard manual rates from 192 to 5696 kbps in
        /// ascending order.
        /// </summary>
        public static IEnumerable<LinkRate> AvailableLinkRates
        {
            get
            {
                yield return new AutoLinkRate();
                foreach (var manualLinkRate in AvailableManualLinkRates)
                {
                    yield return manualLinkRate;
                }
            }
        }

        /// <summary>
        /// Builds a new array on each read, so each list gets its own ManualLinkRate objects.
        /// </summary>
        private static IEnumerable<LinkRate> AvailableManualLinkRates
        {
            get
            {
                return new ManualLinkRate[]
                       {
                           new ManualLinkRate(192),
                           new ManualLinkRate(384),
                           new ManualLinkRate(512),
                           new ManualLinkRate(768),
                           new ManualLinkRate(1024),
                           new ManualLinkRate(1280),
                           new ManualLinkRate(2048),
                           new ManualLinkRate(2304),
                           new ManualLinkRate(2688),
                           new ManualLinkRate(3072),
                           new ManualLinkRate(3456),
                           new ManualLinkRate(3840),
                           new ManualLinkRate(4224),
                           new ManualLinkRate(4608),
                           new ManualLinkRate(4992),
                           new ManualLinkRate(5376),
                           new ManualLinkRate(5696),
                       };
            }
        }

        /// <summary>
        /// A superset for turbo-capable devices: Auto, Auto (turbo), 32, 64 and 128 kbps, then the
        /// 17 standard rates, then 17 higher rates from 6200 to 15304 kbps, all still ascending.
        /// </summary>
        public static IEnumerable<LinkRate> AvailableTurboLinkRates
        {
            get
            {
                yield return new AutoLinkRate();
                yield return new TurboAutoLinkRate();
                yield return new ManualLinkRate(32);
                yield return new ManualLinkRate(64);
                yield return new ManualLinkRate(128);
                foreach (var manualLinkRate in AvailableManualLinkRates)
                {
                    yield return manualLinkRate;
                }
                yield return new ManualLinkRate(6200);
                yield return new ManualLinkRate(6712);
                yield return new ManualLinkRate(7224);
                yield return new ManualLinkRate(7736);
                yield return new ManualLinkRate(8248);
                yield return new ManualLinkRate(8760);
                yield return new ManualLinkRate(9272);
                yield return new ManualLinkRate(9784);
                yield return new ManualLinkRate(10296);
                yield return new ManualLinkRate(10808);
                yield return new ManualLinkRate(11320);
                yield return new ManualLinkRate(11832);
                yield return new ManualLinkRate(12344);
                yield return new ManualLinkRate(13112);
                yield return new ManualLinkRate(13880);
                yield return new ManualLinkRate(14648);
                yield return new ManualLinkRate(15304);
            }
        }
    }
}
