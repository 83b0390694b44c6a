/*
 * Bit flags for dial direction; In and Out combine to 3, and NullModem is zero.
 */
using System;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Ppp
{
    [Flags]
    public enum DialMode
    {
        NullModem = 0,
        In =  1,
        Out = 2

    }
}
