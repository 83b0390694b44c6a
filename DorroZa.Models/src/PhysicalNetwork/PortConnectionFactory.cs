/*
 * Creates each port connection with the PortConnection constructor, which also attaches the new
 * connection to both of its ports.
 */
namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class PortConnectionFactory : IPortConnectionFactory
    {
        #region Public Methods
        public IPortConnection Create(bool up, IPort sourcePort, IPort targetPort)
        {
            return new PortConnection(up, sourcePort, targetPort);
        }
        #endregion
    }

    #endregion

}
