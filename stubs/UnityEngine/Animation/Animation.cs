// Stand-in for Unity's legacy Animation (UnityEngine): named AnimationStates that play, fade, stop and advance with time.
// Poses are not computed; only the playback state is kept.
//
// How a component gets its clips: AddClip(clip, name) and the default clip property (as in Unity), or, for
// Resources JSON, the serialized field "animations" (an AnimationClip array) and "clip". States are made on first use
// for every clip in "animations" and for the default clip.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animation : Behaviour, IEnumerable
	{
		// The clip list as saved with the object (AddClip appends to it, so copies keep added clips).
		[SerializeField]
		private AnimationClip[] animations = new AnimationClip[0];

		[SerializeField]
		private AnimationClip defaultClip;

		// Unity plays the default clip when the component wakes: when it is enabled on an active object outside
		// a scene build, and again after being put away.
		[SerializeField]
		private bool playAutomatically = true;

		private static readonly List<Animation> sAwake = new List<Animation>();

		private readonly List<AnimationState> mStates = new List<AnimationState>();

		// The default clip, played by Play() (and at start when the object is set up with one).
		public AnimationClip clip
		{
			get
			{
				return defaultClip;
			}
			set
			{
				defaultClip = value;
				SyncStates();
			}
		}

		public AnimationCullingType cullingType { get; set; } = AnimationCullingType.AlwaysAnimate;

		public AnimationState this[string name]
		{
			get
			{
				SyncStates();
				return Find(name);
			}
		}

		// True while any state plays.
		public bool isPlaying
		{
			get
			{
				SyncStates();
				foreach (AnimationState state in mStates)
				{
					if (state.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool Play()
		{
			return defaultClip != null && Play(defaultClip.name);
		}

		// Stops the others (in the state's layer, or all) and plays at full weight. A state that is already
		// playing goes on from where it is; a stopped one starts from its time (0 after Stop).
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			SyncStates();
			AnimationState state = Find(animation);
			if (state == null)
			{
				return false;
			}
			foreach (AnimationState other in mStates)
			{
				if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
				{
					other.Stop();
				}
			}
			state.Start();
			return true;
		}

		// Fades the state in over fadeLength while the others (in its layer, or all) fade out and stop.
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
		{
			SyncStates();
			AnimationState state = Find(animation);
			if (state == null)
			{
				return;
			}
			foreach (AnimationState other in mStates)
			{
				if (other != state && other.enabled && (mode == PlayMode.StopAll || other.layer == state.layer))
				{
					other.FadeTo(0f, fadeLength, true);
				}
			}
			if (!state.enabled)
			{
				state.enabled = true;
				state.weight = 0f;
			}
			state.FadeTo(1f, fadeLength, false);
		}

		// Fades the state's weight to targetWeight over fadeLength and leaves the others alone.
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			SyncStates();
			AnimationState state = Find(animation);
			if (state == null)
			{
				return;
			}
			if (!state.enabled)
			{
				state.enabled = true;
				state.weight = 0f;
			}
			state.FadeTo(targetWeight, fadeLength, false);
		}

		// Stops and rewinds every state.
		public void Stop()
		{
			SyncStates();
			foreach (AnimationState state in mStates)
			{
				state.Stop();
			}
		}

		public void Stop(string name)
		{
			SyncStates();
			AnimationState state = Find(name);
			if (state != null)
			{
				state.Stop();
			}
		}

		public bool IsPlaying(string name)
		{
			SyncStates();
			AnimationState state = Find(name);
			return state != null && state.enabled;
		}

		public void Rewind(string name)
		{
			SyncStates();
			AnimationState state = Find(name);
			if (state != null)
			{
				state.time = 0f;
			}
		}

		// Would pose the object at the states' current times; nothing to do without poses.
		public void Sample()
		{
		}

		// A new state for the clip, or, when the name is taken, that state with the new clip.
		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
			{
				return;
			}
			SyncStates();
			AnimationState state = Find(newName);
			if (state != null)
			{
				state.SetClip(clip);
			}
			else
			{
				mStates.Add(new AnimationState(this, newName, clip));
			}
			List<AnimationClip> saved = new List<AnimationClip>(animations ?? new AnimationClip[0]);
			if (!saved.Contains(clip))
			{
				saved.Add(clip);
				animations = saved.ToArray();
			}
		}

		public AnimationClip GetClip(string name)
		{
			SyncStates();
			AnimationState state = Find(name);
			return state != null ? state.clip : null;
		}

		public int GetClipCount()
		{
			SyncStates();
			return mStates.Count;
		}

		// The states; a copy, so the loop may play and stop them.
		public IEnumerator GetEnumerator()
		{
			SyncStates();
			return new List<AnimationState>(mStates).GetEnumerator();
		}

		// Advances the states of every enabled Animation on an active object; run by Engine.Frame.
		internal static void Step(float dt)
		{
			for (int i = sAwake.Count - 1; i >= 0; i--)
			{
				Animation awake = sAwake[i];
				if (awake == null || !awake.enabled || !awake.gameObject.activeInHierarchy)
				{
					awake.awakeId = 0;
					sAwake.RemoveAt(i);
				}
			}
			foreach (Object found in Object.FindObjectsOfType(typeof(Animation)))
			{
				Animation animation = found as Animation;
				if (animation != null && animation.enabled)
				{
					animation.SyncStates();
					foreach (AnimationState state in animation.mStates)
					{
						state.Advance(dt, WrapMode.Default);
					}
				}
			}
		}

		private AnimationState Find(string name)
		{
			foreach (AnimationState state in mStates)
			{
				if (state.name == name)
				{
					return state;
				}
			}
			return null;
		}

		internal static void Reset()
		{
			sAwake.Clear();
		}

		internal override void Woken()
		{
			sAwake.Add(this);
			if (playAutomatically && defaultClip != null)
			{
				Play();
			}
		}

		// A state for each saved clip and for the default clip that has none yet.
		private void SyncStates()
		{
			if (animations != null)
			{
				foreach (AnimationClip saved in animations)
				{
					if (saved != null && Find(saved.name) == null)
					{
						mStates.Add(new AnimationState(this, saved.name, saved));
					}
				}
			}
			if (defaultClip != null && Find(defaultClip.name) == null)
			{
				mStates.Add(new AnimationState(this, defaultClip.name, defaultClip));
			}
		}
	}
}
