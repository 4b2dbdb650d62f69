// Stand-in for PlayMaker's FsmEvent (HutongGames.PlayMaker): a named event that moves an FSM along a transition.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	public class FsmEvent
	{
		static readonly Dictionary<string, FsmEvent> events = new Dictionary<string, FsmEvent>();

		FsmEvent(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>The event of that name; the same object for the same name.</summary>
		public static FsmEvent GetFsmEvent(string name)
		{
			FsmEvent fsmEvent;
			if (!events.TryGetValue(name, out fsmEvent))
			{
				fsmEvent = new FsmEvent(name);
				events[name] = fsmEvent;
			}
			return fsmEvent;
		}
	}
}
