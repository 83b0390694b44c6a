/*
 * Declares a marker attribute with no data that can only be applied to parameters.
 */
using System;

namespace DorroZa.Common {
	[AttributeUsage(AttributeTargets.Parameter)]
	public class NullableAttribute : Attribute {
		public NullableAttribute() { }
	}
}
