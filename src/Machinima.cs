/*
 * Plays a scripted sequence in which named actors perform a list of moments one after another.
 * Start prepares every actor and starts the first moment, and each moment crossfades an animation,
 * plays an audio set and moves its actor toward a target. After each moment's duration, Invoke
 * calls FinishCurrentMoment, which advances the index, wrapping to zero, while Update moves the
 * current moment every frame.
 */
using UnityEngine;
using System;

public class Machinima : MonoBehaviour
{
	[Serializable]
	public class Actor
	{
		public string id;
		public GameObject root;
		public Animation animation { get; private set; }

		public void Start()
		{
			// Must run before any moment uses animation; Machinima.Start does this first.
			animation = root.GetComponentInChildren<Animation>();
		}
	}

	[Serializable]
	public class Moment
	{
		public string actorId;
		public float duration;
		public string animationName;
		public float crossfade = 0.6f;
		public Transform target;
		public float volume = 1f;
		public AudioSet audioSet;

		private Actor _actor;
		
		private bool _moving;
		private float _movedAt;
		private float _moveDuration;
		private Vector3 _originPosition;
		private Quaternion _originRotation;
		private Vector3 _destinationPosition;
		private Quaternion _destinationRotation;

		/// <summary>
		/// Returns how long the moment lasts. Example: duration 0 with a 3.2 s clip lasts 3.2 s.
		/// </summary>
		public float Start(Machinima machinima)
		{
			float result = duration;

			_actor = machinima.GetActor(actorId);
			if (!String.IsNullOrEmpty(animationName) && _actor != null && _actor.animation)
			{
				// Crossfade can be 0, in which case we just want to transition exactly
				// between animations, with no blending.
				if (crossfade > 0)
				{
					_actor.animation.CrossFade(animationName, crossfade);
				} else {
					_actor.animation.Play(animationName);
				}

				// If no duration is set, use length of animation.
				if (result <= 0)
				{
					result = _actor.animation[animationName].length;
				}
			}

			if (audioSet != null)
			{
				// A volume of zero or below is replaced by 1 in the field itself, so the change
				// persists.
				if (volume <= 0) { volume = 1f; }

				GameObject emitter = null;
				audioSet.Play(emitter, volume);
			}

			// The move spans the whole moment duration.
			if (target != null && _actor != null)
			{
				_moving = true;
				_movedAt = Time.time;
				_moveDuration = result;
				_originPosition = _actor.root.transform.position;
				_originRotation = _actor.root.transform.rotation;
				_destinationPosition = target.transform.position;
				_destinationRotation = target.transform.rotation;
			}

			return result;
		}

		public void Update(Machinima machinima)
		{
			if (_moving)
			{
				// Example: 1.5 s into a 3 s move puts the actor halfway. Lerp and Slerp clamp t at
				// 1, so the actor then rests on the target.
				float t = ((Time.time - _movedAt) / _moveDuration);
				_actor.root.transform.position = Vector3.Lerp(_originPosition, _destinationPosition, t);
				_actor.root.transform.rotation = Quaternion.Slerp(_originRotation, _destinationRotation, t);
			}
		}
	}

	public Actor[] actors;
	public Moment[] moments;
	public bool loop;

	private int _currentMomentIndex = 0;

	/// <summary>
	/// Returns the first actor whose id matches. A null or empty id returns null without a warning.
	/// </summary>
	public Actor GetActor(string actorId)
	{
		if (!String.IsNullOrEmpty(actorId))
		{
			foreach (Actor actor in actors)
			{
				if (actor.id == actorId) { return actor; }
			}

			Debug.LogWarning("Failed to find Machinima Actor for ID: " + actorId);
		}

		return null;
	}

	void Start()
	{
		foreach (Actor actor in actors)
		{
			actor.Start();
		}

		_currentMomentIndex = 0;
		StartCurrentMoment();
	}

	private void Update()
	{
		UpdateCurrentMoment();
	}

	private void StartCurrentMoment()
	{
		if (_currentMomentIndex < moments.Length)
		{
			Moment moment = moments[_currentMomentIndex];
			float durationActual = moment.Start(this);
			// Unless looping, the last moment never schedules a finish, so it stays current from then on.
			if ((_currentMomentIndex + 1) < moments.Length || loop)
			{
				Invoke("FinishCurrentMoment", durationActual);
			}
		}
	}

	private void UpdateCurrentMoment()
	{
		if (_currentMomentIndex < moments.Length)
		{
			Moment moment = moments[_currentMomentIndex];
			moment.Update(this);
		}
	}

	private void FinishCurrentMoment()
	{
		_currentMomentIndex++;

		// Wraps to zero only when looping, because without loop the last moment never schedules a
		// finish.
		if (_currentMomentIndex >= moments.Length)
		{
			_currentMomentIndex = 0;
		}

		StartCurrentMoment();
	}
}
