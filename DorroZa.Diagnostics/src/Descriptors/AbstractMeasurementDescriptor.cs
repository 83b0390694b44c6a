/*
 * Base for measurement descriptors, holding a required name, a key list that starts empty and is
 * copied into an array on every assignment, and a settable parent group that child-producing
 * groups fill in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Diagnostics.Descriptors
{
    public abstract class AbstractMeasurementDescriptor : IAbstractMeasurementDescriptor
    {
        private IEnumerable<string> m_keys;

        protected AbstractMeasurementDescriptor(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            Keys = new string[0];
        }

        public string Name { get; }
        public IEnumerable<string> Keys
        {
            get { return m_keys; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // ToArray enumerates the incoming sequence once, so later changes to the caller's
                // collection or re-runs of a deferred query don't affect the stored keys.
                m_keys = value.ToArray();
            }
        }

        public IMeasurementDescriptorGroup Parent { get; set; }
    }
}
