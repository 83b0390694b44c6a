/*
 * Wraps a value with an expiry time that is checked against an injected clock. The parameterless
 * form holds no value and is never valid. The other form stores the value with its expiry
 * converted to UTC. Value throws once the clock's UTC time has passed the expiry, while RawValue
 * returns whatever was stored.
 */
using System;

namespace DorroZa.Common
{
    public class Cached<T>
    {
        private readonly T m_value;


        public Cached(ITimeProvider timeProvider)
        {
            if (timeProvider == null)
            {
                throw new ArgumentNullException(nameof(timeProvider));
            }

            TimeProvider = timeProvider;

            m_value = default(T);
            ExpirationDate = DateTime.MinValue;
            HasValue = false;
        }

        public Cached(T value, DateTime expirationsDate, ITimeProvider timeProvider)
        {
            if (timeProvider == null)
            {
                throw new ArgumentNullException(nameof(timeProvider));
            }

            m_value = value;
            // Converted to UTC because IsExpired compares it with TimeProvider.UtcNow: a local
            // 12:00 at UTC+2 becomes 10:00 UTC. ToUniversalTime treats an Unspecified Kind as
            // local time.
            ExpirationDate = expirationsDate.ToUniversalTime();
            TimeProvider = timeProvider;

            HasValue = true;
        }


        public bool HasValue { get; }
        public bool IsValid => HasValue && !IsExpired;
        /// <summary>
        /// The value is still valid at the exact moment UtcNow equals ExpirationDate.
        /// </summary>
        public bool IsExpired => TimeProvider.UtcNow > ExpirationDate;


        public T RawValue => m_value;

        public T Value
        {
            get
            {
                if (!IsValid)
                {
                    throw new InvalidOperationException("Value not set or expired.");
                }

                return RawValue;
            }
        }

        public DateTime ExpirationDate { get; }
        public ITimeProvider TimeProvider { get; }


        public override string ToString()
        {
            if (!HasValue)
            {
                return "Value not set.";
            }

            return RawValue.ToString();
        }


        /// <summary>
        /// Goes through Value, so the conversion throws in the same way when the value is unset or
        /// expired.
        /// </summary>
        public static explicit operator T(Cached<T> value)
        {
            return value.Value;
        }
    }
}
