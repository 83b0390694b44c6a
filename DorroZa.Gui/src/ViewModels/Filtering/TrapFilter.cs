/*
 * Offers filter choices that select devices by the traps recorded for their IP address: any trap
 * at all, or a trap no older than 15 or 30 minutes, or 1, 8, 12 or 24 hours. Filter yields these
 * seven fixed choices. For each one, MakeFilter builds a predicate that queries the trap database
 * through LockedQuery and reads the current time from the injected time provider.
 * TrapFilterInstance turns the age limit into a label and compares choices by that label.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.ApplicationServices.Traps;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DorroZa.Gui.ViewModels.Filtering
{
    public class TrapFilter
        : FilterBase<TrapFilterInstance>
    {
        private readonly ITrapDatabase m_trapDatabase;
        private readonly ITimeProvider m_timeProvider;

        public TrapFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger,
            ITrapDatabase trapDatabase,
            ITimeProvider timeProvider
        )
            : base(globalState, network, messenger)
        {
            if (trapDatabase == null)
                throw new ArgumentNullException("trapDatabase");

            if (timeProvider == null)
                throw new ArgumentNullException("timeProvider");

            m_trapDatabase = trapDatabase;
            m_timeProvider = timeProvider;
        }

        protected override IEnumerable<TrapFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            // The null limit is the "any trap" choice. The nodes argument has no effect on the
            // list.
            yield return new TrapFilterInstance(null, MakeFilter(null));
            yield return new TrapFilterInstance(TimeSpan.FromMinutes(15), MakeFilter(TimeSpan.FromMinutes(15)));
            yield return new TrapFilterInstance(TimeSpan.FromMinutes(30), MakeFilter(TimeSpan.FromMinutes(30)));
            yield return new TrapFilterInstance(TimeSpan.FromHours(1), MakeFilter(TimeSpan.FromHours(1)));
            yield return new TrapFilterInstance(TimeSpan.FromHours(8), MakeFilter(TimeSpan.FromHours(8)));
            yield return new TrapFilterInstance(TimeSpan.FromHours(12), MakeFilter(TimeSpan.FromHours(12)));
            yield return new TrapFilterInstance(TimeSpan.FromHours(24), MakeFilter(TimeSpan.FromHours(24)));
        }

        private IFilterExpression MakeFilter(TimeSpan? timeSpan)
        {
            return new FilterExpression(delegate (INetworkNode node) {
                IDeviceNode deviceNode = node as IDeviceNode;

                // Nodes that are not devices, and devices without an IP address, never match,
                // because traps are looked up by address.
                if (deviceNode == null)
                    return false;

                if (deviceNode.IPAddress == null)
                    return false;

                return m_trapDatabase.LockedQuery(delegate (IEnumerable<TrapEntry> entries) {
                    // The time is read each time the predicate runs, inside the query, so the same
                    // predicate reflects the current moment on every run.
                    var now = m_timeProvider.UtcNow;

                    // The age test is inclusive. With a 15-minute limit and now at 10:20, a trap
                    // at 10:05 (age 15 minutes) matches and one at 10:04 does not. A trap stamped
                    // after now has a negative age and also matches.
                    return entries.Any(entry =>
                        entry.DeviceAddress.Equals(deviceNode.IPAddress)
                        &&
                        (
                            timeSpan == null ||
                            now - entry.TimestampUtc <= timeSpan.Value
                        )
                    );
                });
            });
        }
    }

    public class TrapFilterInstance
        : Base
    {
        /// <summary>
        /// A null value means no age limit.
        /// </summary>
        private readonly TimeSpan? m_maxAge;

        public TrapFilterInstance(
            TimeSpan? maxAge,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            m_maxAge = maxAge;
        }

        public string Criteria
        {
            get
            {
                // Equality below compares this text, so two limits that format to the same text
                // count as one choice.
                return ((m_maxAge != null) ? $"No older than {m_maxAge.Value.FormatHumanReadableTimeSpan()}" : "Any");
            }
        }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != GetType())
                return false;

            return Criteria.Equals(((TrapFilterInstance) obj).Criteria);
        }
    }
}
