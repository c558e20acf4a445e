/*
 * Names six situations as an internal enum; no behaviour attached here.
 */
using Dissonance;
using Unity.Netcode;

namespace Isolation
{
    internal enum Situation
    {
        Inactive,
        Outside,
        Alone,
        Company,
        Regrouped,
        Frozen
    }
}
