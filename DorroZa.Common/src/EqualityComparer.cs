using System;
using System.Collections.Generic;

namespace DorroZa.Common
{
    /// <summary>
    /// Utility class for comparing instances of reference types.
    /// </summary>
    /// <typeparam name="T">Reference type to be compared.</typeparam>
    public class EqualityComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// Only equality is delegated. Hashing always uses the default GetHashCode of the object.
        /// </summary>
        private readonly Func<T, T, bool> m_equalityOperator;

        /// <summary>
        /// Constructs new equality  comparator.
        /// </summary>
        public EqualityComparer(Func<T, T, bool> equalityOperator)
        {
            if (equalityOperator == null)
            {
                throw new ArgumentNullException("equalityOperator");
            }

            m_equalityOperator = equalityOperator;
        }

        /// <summary>
        /// Determines whether the specified objects are equal
        /// </summary>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(T x, T y)
        {
            // The delegate receives nulls unchanged.
            return m_equalityOperator.Invoke(x,y);
        }

        /// <summary>
        /// Returns a hash code for the specified object. 
        /// </summary>
        /// <returns>
        /// Hash code for the specified object.
        /// </returns>
        /// <param name="obj">The <see cref="T:System.Object"></see> for which a hash code is to be returned.</param>
        /// <exception cref="T:System.ArgumentNullException">The type of <paramref name="obj"/> is a reference type and <paramref name="obj"/> is null.</exception>
        public int GetHashCode(T obj)
        {
            // Callers must make sure that items the delegate treats as equal also have equal
            // default hash codes. Otherwise hash-based collections will never match them. A null
            // obj throws.
            return obj.GetHashCode();
        }
    }
}
