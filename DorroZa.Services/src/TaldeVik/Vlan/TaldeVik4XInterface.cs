using System;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Vlan
{
	/// <summary>
	/// Interface of a TaldeVik 4.x device, with a primary and a secondary CIDR address.
	/// </summary>
	public class TaldeVik4XInterface : Interface
	{
		public Boolean IsIpAddressEnabled { get; set; }
		public CidrAddress PrimaryAddress { get; set; }
		public CidrAddress SecondaryAddress { get; set; }
		public Boolean IsIpConfigEnabled { get; set; }
	}
}
