/*
 * Builds IpConfigGetDetailsCommand instances that share one device query, rejecting a null query
 * at construction. A null target node makes the command constructor throw from Create.
 */
using System;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
    public class IpConfigGetDetailsCommandFactory : IIpConfigGetDetailsCommandFactory
    {
        private readonly IDeviceQuery m_deviceQuery;
       
        public IpConfigGetDetailsCommandFactory(IDeviceQuery deviceQuery)
        {
            if (deviceQuery == null)
            {
                throw new ArgumentNullException("deviceQuery");
            }
     
            m_deviceQuery = deviceQuery;
        }

        public IIpConfigGetDetailsCommand Create(IDeviceNode targetObject)
        {
            return new IpConfigGetDetailsCommand(targetObject, m_deviceQuery);
        }
    }
}
