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

		// The instance id this component had when it woke; a copy has another id, so it wakes by itself.
		internal int awakeId;

		/// <summary>An engine component (not a script) waking on an active object, once until put away: Animation
		/// and AudioSource start to play.</summary>
		internal void Wake()
		{
			if (awakeId == GetInstanceID() || !enabled || Scene.deferDepth > 0 || gameObject.isAsset || !gameObject.activeInHierarchy)
				return;
			awakeId = GetInstanceID();
			Woken();
		}

		internal virtual void Woken()
		{
		}
	}
}
