/*
 * Base for types that carry a set of helper objects. Each helper is built from the binder instance
 * during construction and is later found by its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Common
{
    public abstract class AttachedObjectBinder<T> : IAttachedObjectBinder
    {
        /// <summary>
        /// Each entry pairs an attached object's runtime type with the object itself, kept in the
        /// order the constructors were given.
        /// </summary>
        private readonly Tuple<Type, object>[] m_attachedObjects;


        protected AttachedObjectBinder(IEnumerable<Func<T, object>> attachedObjectConstructors)
        {
            if (attachedObjectConstructors == null)
            {
                throw new ArgumentNullException(nameof(attachedObjectConstructors));
            }

            m_attachedObjects = attachedObjectConstructors.Select(cons =>
            {
                // The constructors run inside the base constructor, before the subclass's own
                // constructor body, so they see the subclass with that body's fields not yet set.
                // The cast fails unless the concrete type is a T.
                var obj = cons((T)(object)this);
                return new Tuple<Type, object>(obj.GetType(), obj);
            }).ToArray();
        }


        public TObject GetAttachedObject<TObject>()
        {
            var count = m_attachedObjects.Length;
            var sought = typeof(TObject);

            for (var i = 0; i < count; i++)
            {
                // Returns the first entry whose type is TObject or derives from or implements it,
                // so when two objects match, the earlier one wins.
                if (sought.IsAssignableFrom(m_attachedObjects[i].Item1))
                {
                    return (TObject)m_attachedObjects[i].Item2;
                }
            }

            throw new ArgumentException($"Object of type {sought.Name} not attached.");
        }
    }
}
