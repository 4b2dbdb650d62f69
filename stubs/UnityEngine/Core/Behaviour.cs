// Stand-in for Unity's Behaviour (UnityEngine): a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (value == enabledFlag)
					return;
				enabledFlag = value;
				MonoBehaviour behaviour = this as MonoBehaviour;
				if ((object)behaviour != null)
					Scene.EnabledChanged(behaviour);
				else if (value)
					Scene.ActivateComponent(this);
			}
		}

		/// <summary>An engine component (not a script) waking on an active object: Animation and AudioSource start to play.</summary>
		internal virtual void Wake()
		{
		}
	}
}
