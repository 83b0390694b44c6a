 /*
  * Builds UpdateConnectionsCommand instances for single device nodes. It holds the messenger,
  * device query, connection applicator, log and command runner that every command it creates
  * shares. Each Create call pairs those with the given node and cancellation token. The node is
  * null-checked only by the command's constructor.
  */
 using System; 
using System.Threading; 
using GalaSoft.MvvmLight.Messaging; 
using log4net; 
using DorroZa.Common; 
using DorroZa.Models.PhysicalNetwork; 
using DorroZa.Services;

namespace DorroZa.Commands 
{
 public class UpdateConnectionsCommandFactory : IUpdateConnectionsCommandFactory 
{ 
private readonly IMessenger m_messenger;
 private readonly IDeviceQuery m_deviceQuery; 
private readonly IConnectionApplicator m_connectionApplicator; 
private readonly ILog m_log; 
private readonly ICommandRunnerService m_commandRunnerService;

public UpdateConnectionsCommandFactory(IMessenger messenger, IDeviceQuery deviceQuery, IConnectionApplicator connectionApplicator, ILog log, ICommandRunnerService commandRunnerService) 
{ 
if (messenger == null) 
{ 
throw new ArgumentNullException(nameof(messenger)); 
} if (deviceQuery == null) 
{ 
throw new ArgumentNullException(nameof(deviceQuery)); 
} if (connectionApplicator == null) 
{ 
throw new ArgumentNullException(nameof(connectionApplicator)); 
} if (log == null) 
{ 
throw new ArgumentNullException(nameof(log)); 
} if (commandRunnerService == null) 
{ 
throw new ArgumentNullException(nameof(commandRunnerService)); 
} m_messenger = messenger; 
m_deviceQuery = deviceQuery; 
m_connectionApplicator = connectionApplicator; 
m_log = log; 
m_commandRunnerService = commandRunnerService; 
}

/// <summary>
/// Returns the general ICommand type, so callers see only the command interface. Note that the
/// command constructor takes the cancellation token before the runner service, unlike this
/// factory's own parameter order.
/// </summary>
public ICommand Create(IDeviceNode node, CancellationToken cancellationToken) 
{ 
return new UpdateConnectionsCommand(node, m_messenger, m_deviceQuery, m_connectionApplicator, m_log, cancellationToken, m_commandRunnerService); 
} 
} 
}
