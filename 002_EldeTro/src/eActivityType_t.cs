/*
 * Activity-type bit flags. Each is a distinct power of two from 1 to 32, so values can be
 * combined.
 */
using System;

namespace EldeTro
{
    [Flags]
    public enum eActivityType_t
    {
        LocationOnly = 1,
        TreatType = 2,
        Attendant = 4,
        Resource = 8,
        Guide = 16,
        _Logistic_ = 32
    }
}
