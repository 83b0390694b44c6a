/*
 * Extension casts on any object: CastTo throws on a type mismatch, while As returns null.
 */
namespace DorroZa.Common {
	public static class ObjectExtensions {
		public static T CastTo<T>(this object @object) {
			return (T)@object;
		}

		public static T As<T>(this object @object) where T: class {
			return @object as T;
		}
	}
}
