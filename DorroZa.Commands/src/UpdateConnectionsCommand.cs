 /*
  * Refreshes the LLDP connections of one device node and pushes them into that node's network.
  * DoExecute runs a GetConnectionCommand for the node through the command runner service and keeps
  * the list taken from its result. DoApply wraps that list in a one-entry dictionary keyed by the
  * node and hands it to the connection applicator for the node's network. It then sends a
  * completion message through the messenger. The list lives in m_connections between the two
  * phases, so DoApply depends on DoExecute having run.
  */
 using System; 
using System.Collections.Generic; 
using System.Threading; 
using GalaSoft.MvvmLight.Messaging; 
using log4net; 
using DorroZa.Common; 
using DorroZa.Models.PhysicalNetwork; 
using DorroZa.Services;
using LldpConnectionItem = DorroZa.Models.PhysicalNetwork.LldpConnectionItem;

namespace DorroZa.Commands 
{
 public class UpdateConnectionsCommand : CancellableCommand 
{ 
private readonly IMessenger m_messenger;
 private readonly IDeviceQuery m_deviceQuery; 
private readonly IConnectionApplicator m_connectionApplicator; 
private IList<LldpConnectionItem> m_connections; 
private readonly ILog m_log; 
private readonly ICommandRunnerService m_commandRunnerService; 
private readonly IDeviceNode m_node;

public UpdateConnectionsCommand(IDeviceNode node, IMessenger messenger, IDeviceQuery deviceQuery, IConnectionApplicator connectionApplicator, ILog log, CancellationToken cancellationToken, ICommandRunnerService commandRunnerService) : base(cancellationToken) 
{ 
if (node == null) 
{ 
throw new ArgumentNullException(nameof(node)); 
} if (messenger == null) 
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
} m_node = node; 
m_messenger = messenger; 
m_deviceQuery = deviceQuery; 
m_connectionApplicator = connectionApplicator; 
m_log = log; 
m_commandRunnerService = commandRunnerService; 
}

protected override void DoExecute(ICommandStatusReporter commandStatusReporter) 
{ 
commandStatusReporter.ReportProgress(-1, "Updating connections..."); 
// The nested query command receives this command's cancellation token and log.
GetConnectionCommand command = new GetConnectionCommand(m_node, m_deviceQuery, CancellationToken, m_log); 
var result = m_commandRunnerService.RunCommand<IList<LldpConnectionItem>>(m_node, command); 
m_connections = result.Result; 
}

protected override void DoApply() 
{ 
var connectionDictionary = new Dictionary<IDeviceNode, IList<LldpConnectionItem>>() { {m_node, m_connections } };
 m_connectionApplicator.ApplyConnectionsOnNetwork(m_node.Network, connectionDictionary); 
// The Ok message is sent only after the applicator returns; if applying throws, no completion
// message goes out.
m_messenger.Send(ConnectionScanCompleteMessage.Ok()); 
} 
} 
}
