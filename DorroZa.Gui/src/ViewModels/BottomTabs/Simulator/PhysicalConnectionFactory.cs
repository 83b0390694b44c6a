/*
 * Builds link view models and gives each one the painter injected here, so all of them draw their
 * icons with the same painter; a null connection makes the PhysicalConnection constructor throw.
 */
using System;
using DorroZa.ApplicationServices;
using DorroZa.Simulator.Models;

namespace DorroZa.Gui.ViewModels.BottomTabs.Simulator
{
    public class PhysicalConnectionFactory : IPhysicalConnectionFactory
    {
        private readonly IDevicePainter m_devicePainter;

        public PhysicalConnectionFactory(IDevicePainter devicePainter)
        {
            if (devicePainter == null) throw new ArgumentNullException("devicePainter");
            m_devicePainter = devicePainter;
        }

        public IPhysicalConnection Create(Connection connection)
        {
            return new PhysicalConnection(connection, m_devicePainter);
        }
    }
}
