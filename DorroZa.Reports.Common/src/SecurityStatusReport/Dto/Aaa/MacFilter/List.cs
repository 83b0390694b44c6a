/*
 * Holds one MAC filter list of an AAA configuration and its entries.
 */
using DorroZa.Common;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Aaa.MacFilter
{
    public class List
    {
        private MacEntry[] m_entries;

        public Settings Aaa { get; set; }
        public int Id { get; set; }
        public string Description { get; set; }

        public MacEntry[] Entries
        {
            get
            {
                return m_entries;
            }
            set
            {
                // Detaches the previous entries before linking the new ones, so each entry's List
                // points at the list that currently holds it.
                m_entries?.ForEach(e => e.List = null);
                m_entries = value;
                m_entries?.ForEach(e => e.List = this);
            }
        }
    }
}
