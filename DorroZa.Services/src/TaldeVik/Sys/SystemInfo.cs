/*
 * Service-level system description holding the device's architecture, platform and product
 * strings.
 */
namespace DorroZa.Services.TaldeVik.Sys
{
	public class SystemInfo
	{
		public string Architecture { get; set; }
		public string Platform { get; set; }
		public string Product { get; set; }
	}
}
