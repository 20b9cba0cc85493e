/*
 * Lists five display formats that a tracked statistic can take.
 */
using UnityEngine;

namespace StageDebrief.Tracking
{
    internal enum StatFormat
    {
        Count,
        Damage,
        Gold,
        Seconds,
        Distance
    }
}
