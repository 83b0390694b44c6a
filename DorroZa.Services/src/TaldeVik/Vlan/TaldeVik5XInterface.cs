using System;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Vlan
{
	/// <summary>
	/// Interface of a TaldeVik 5.x device, with a list of addresses. The list starts empty, not null.
	/// </summary>
	public class TaldeVik5XInterface : Interface
	{
		public TaldeVik5XInterface()
		{
			Addresses = new CidrAddress[0];
		}

		public CidrAddress[] Addresses { get; set; }
		public Boolean IsLinkLocalAddressEnabled { get; set; }
		public Boolean IsDhcpEnabled { get; set; }
	}
}
