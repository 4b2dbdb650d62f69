using UnityEngine;

/// <summary>
/// A navigation agent, whichever backend moves it: NavAgentAstarPath (A*) or NavAgentUnity
/// (NavMeshAgent). NavAgentProxyFactory picks one.
/// </summary>
public interface NavAgentProxy
{
	Vector3 SteeringTarget { get; }
	Vector3 DesiredVelocity { get; }
	bool IsPathReady { get; }
	bool IsInaccessible { get; }
	Vector3 Destination { get; set; }

	void ResetPath();
	void Stop();
	void Resume();
	void Move(Vector3 delta);
	void SetUpdatePosition(bool update);
	void SetUpdateRotation(bool update);
	bool FindNearestPoint(Vector3 position, float radius, out Vector3 point);
}
