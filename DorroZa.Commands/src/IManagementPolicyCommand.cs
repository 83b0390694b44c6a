 /*
  * Holds the outcome of applying a management policy to one device. An abstract base pairs the
  * device with the policy, the success subtype adds nothing to it, and the error subtype adds a
  * message and two settable step flags. Callers tell the outcome apart by the concrete type. Every
  * constructor throws ArgumentNullException for a null device, policy or message.
  */
 using System; 
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Commands 
{
 public class SetManagementPolicyErrorResult : SetManagementPolicyResult 
{ 
public SetManagementPolicyErrorResult(INetworkNode device, ManagementPolicy managementPolicy, string errorMessage) : base(device, managementPolicy) 
{ 
if (errorMessage == null) 
{ 
throw new ArgumentNullException(nameof(errorMessage)); 
} ErrorMessage = errorMessage; 
}

public string ErrorMessage { get; }
 /// <summary>
 /// Both flags are false until something sets them after construction; the constructor never
 /// touches them.
 /// </summary>
 public bool ProtocolDisableStepPassed { get; set; } 
public bool AdminPasswordStepPassed { get; set; } 
}

public class SetManagementPolicySuccessResult : SetManagementPolicyResult 
{ 
public SetManagementPolicySuccessResult(INetworkNode device, ManagementPolicy managementPolicy) : base(device, managementPolicy) 
{ 
} 
}

public abstract class SetManagementPolicyResult 
{ 
protected SetManagementPolicyResult(INetworkNode device, ManagementPolicy managementPolicy) 
{ 
if (device == null) 
{ 
throw new ArgumentNullException(nameof(device)); 
} if (managementPolicy == null) 
{ 
throw new ArgumentNullException(nameof(managementPolicy)); 
} Device = device; 
ManagementPolicy = managementPolicy;
 }

public INetworkNode Device { get; }
 public ManagementPolicy ManagementPolicy { get; } 
} 
}
