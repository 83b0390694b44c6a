/*
 * Represents the host and its interfaces; the constructor copies them into a list and sets each
 * one's DorroZaHost to itself, so an interface given to two hosts points to the later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Simulator.Models
{
    public class DorroZaHost
    {
        public DorroZaHost(IEnumerable<HostInterface> interfaces)
        {
            if (interfaces == null)
                throw new ArgumentNullException(nameof(interfaces));

            Interfaces = interfaces.ToList();

            foreach (var @interface in Interfaces)
            {
                @interface.DorroZaHost = this;
            }
        }

        public IList<HostInterface> Interfaces { get; }

    }
}
