/*
 * Adds nothing to AIEventBase; only its own type sets it apart.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    public class AIEventDeath : AIEventBase
    {}
}
