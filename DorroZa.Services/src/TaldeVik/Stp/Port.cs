/*
 * Stp port known only by its name; AggregatePort extends it.
 */
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Stp
{
	public class Port
	{
		public SingleTaldeVikPortName Name { get; set; }
	}
}
