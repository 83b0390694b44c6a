/*
 * Bit flags for PPP authentication protocols; Auto is zero, meaning no flag is set.
 */
using System;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Ppp
{
    [Flags]
    public enum AuthProtocol
    {
        Auto = 0,
        Pap = 1,
        Chap = 2,
        MsChap = 8,
        MsChapv2 = 4,
    }
}
