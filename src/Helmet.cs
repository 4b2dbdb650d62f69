using UnityEngine;

/// <summary>
/// Enabled on a character wearing a helmet: its head-shot damage targets count as protected, so
/// only armour-piercing rounds hurt through them.
/// </summary>
[AddComponentMenu("Welvidex/Character/Helmet")]
public class Helmet : MonoBehaviour
{
	/// <summary>
	/// Marks the head-shot targets of damageTargets protected while the helmet is enabled, and
	/// unprotected while it is not.
	/// </summary>
	public void Apply(DamageTargets damageTargets)
	{
		if (damageTargets == null || damageTargets.Targets == null)
		{
			return;
		}
		foreach (DamageTargets.TargetData target in damageTargets.Targets)
		{
			if (target.IsHeadShot)
			{
				target.IsProtectedByHelmet = enabled;
			}
		}
	}
}
