/*
 * A flags enum where FirstLineHeader is 1 and SameSizedColumns is 2, so both together equal 3.
 */
using System;

namespace RenbeTec.Extensions
{
    [Flags]
    public enum ColumnOption
    {
        None,
        FirstLineHeader = (1 << 0),
        SameSizedColumns = (1 << 1),
    }
}
