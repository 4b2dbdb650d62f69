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
			}
		}
	}
}
