using System;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto
{
    /// <summary>
    /// An installed certificate, by label, subject and validity.
    /// </summary>
    public class Certificate
    {
        public string Label { get; set; }
        public string Subject { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime ValidTo { get; set; }
    }
}
