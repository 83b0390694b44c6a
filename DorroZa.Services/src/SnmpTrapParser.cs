/*
 * Classifies a received trap by its OID alone. A static table maps the two standard link traps and
 * a set of enterprise trap OIDs to TrapId values. Parse returns the mapped value, or
 * TrapId.Unknown when the OID is not in the table. The variable bindings must not be null but are
 * never read.
 */
using System;
using System.Collections.Generic;
using SnmpSharpNet;

namespace DorroZa.Services
{
    public class SnmpTrapParser : ISnmpTrapParser
    {
        /// <summary>
        /// Keys are looked up with Oid's own equality and hash code, so an incoming OID must take
        /// the same form as these entries. For example, the trap host turns an SNMPv1 trap from
        /// enterprise 1.3.6.1.4.1.16177.2.1.6.2 with specific 1 into 1.3.6.1.4.1.16177.2.1.6.2.0.1,
        /// which maps to FrntRingUp. It turns generic trap 2 into 1.3.6.1.6.3.1.1.5.3, which maps
        /// to LinkDown.
        /// </summary>
        private static readonly IDictionary<Oid, TrapId> s_trapOidMappings = new Dictionary<Oid, TrapId>
        {
            { new Oid("1.3.6.1.6.3.1.1.5.3"                 ), TrapId.LinkDown                     },
            { new Oid("1.3.6.1.6.3.1.1.5.4"                 ), TrapId.LinkUp                       },

            // FRNT Ring Up     .1.3.6.1.4.1.16177.2.1.6.2.0.1
            // FRNT Ring Down   .1.3.6.1.4.1.16177.2.1.6.2.0.2

            { new Oid("1.3.6.1.4.1.16177.2.1.6.2.0.1"      ), TrapId.FrntRingUp                   },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.2.0.2"      ), TrapId.FrntRingDown                 },

            { new Oid("1.3.6.1.4.1.16177.2.1.6.3.0.1"      ), TrapId.LffRemoteLinkUp              },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.3.0.2"      ), TrapId.LffRemoteLinkFail            },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.4.0.1"      ), TrapId.SummaryStatusOk              },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.4.0.2"      ), TrapId.SummaryStatusWarning         },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.1.0.1"      ), TrapId.DigitalInHigh                },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.1.0.2"      ), TrapId.DigitalInLow                 },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.1.0.3"      ), TrapId.PowerSupplyHigh              },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.1.0.4"      ), TrapId.PowerSupplyLow               },

            { new Oid("1.3.6.1.4.1.16177.2.1.6.1.0.5"      ), TrapId.TemperatureHigh              },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.1.0.6"      ), TrapId.TemperatureLow               },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.1"      ), TrapId.DdmVoltageHigh               },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.2"      ), TrapId.DdmVoltageLow                },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.3"      ), TrapId.DdmTemperatureHigh           },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.4"      ), TrapId.DdmTemperatureLow            },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.5"      ), TrapId.DdmBiasCurrentHigh           },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.6"      ), TrapId.DdmBiasCurrentLow            },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.7"      ), TrapId.DdmTxPowerHigh               },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.8"      ), TrapId.DdmTxPowerLow                },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.9"      ), TrapId.DdmRxPowerHigh               },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.5.0.10"     ), TrapId.DdmRxPowerLow                },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.6.0.1"      ), TrapId.AddressConflictDetected      },
            { new Oid("1.3.6.1.4.1.16177.2.1.6.6.0.2"      ), TrapId.AddressConflictCleared       },
            { new Oid("1.3.6.1.2.1.10.48.0.2"              ), TrapId.SnrMarginCrossed             },
        };

        #region ISnmpTrapParser Members

        /// <summary>
        /// A null OID or a null binding collection throws ArgumentNullException, even though the
        /// bindings play no part in the lookup.
        /// </summary>
        public TrapId Parse(Oid trapOid, VbCollection vbCollection)
        {
            if (trapOid == null)
            {
                throw new ArgumentNullException(nameof(trapOid));
            }
            if (vbCollection == null)
            {
                throw new ArgumentNullException(nameof(vbCollection));
            }
            // The key is looked up twice, once by ContainsKey and once by the indexer. The table
            // is never changed after it is initialized, so both lookups see the same entries.
            if (!s_trapOidMappings.ContainsKey(trapOid))
            {
                return TrapId.Unknown;
            }
            return s_trapOidMappings[trapOid];
        }

        #endregion
    }
}
