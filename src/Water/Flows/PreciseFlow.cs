/*
 * Declares a flow that adds nothing to BaseFlow's behaviour.
 */
using UnityEngine;
using Five;

namespace Water.Flows
{
    public class PreciseFlow : BaseFlow
    {
    }
}
