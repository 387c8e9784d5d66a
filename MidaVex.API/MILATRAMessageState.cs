/*
 * Declares message states as bit flags that can be combined.
 */
using System;

namespace MidaVex.API
{
    [Flags]
    public enum MILATRAMessageState
    {
        Unread   = 1,
        Read     = 2,
        Expired  = 4,
        Deleted  = 8
    }
}
