/*
 * Holds the alarm list and the number the next added alarm will receive. The default constructor
 * starts numbering at 1 with no entries. The other constructor copies the given entries into a new
 * list and rejects null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.ApplicationServices.Alarms
{
    public class AlarmCollection
    {
        public AlarmCollection()
        {
            NextNumber = 1;
            Entries = new List<IAlarm>();
        }

        public AlarmCollection(uint nextNumber, IEnumerable<IAlarm> entries)
        {
            if (entries == null)
            {
                throw new ArgumentNullException(nameof(entries));
            }

            NextNumber = nextNumber;
            Entries = entries.ToList();
        }

        public uint NextNumber { get; set; }

        public List<IAlarm> Entries { get; }
    }
}
