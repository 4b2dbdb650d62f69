using UnityEngine;

// Builds the sniper-range scene (scenes are not written; the host makes its objects as
// the scene would hold them): a player behind the seven firing positions, the rifle with its
// two cameras, muzzle flash ("Shoot"), shell and sounds, seven targets down the range along +X and a
// backstop wall.
public static class RangeScene
{
	public const string Name = "Range";

	public static void Build()
	{
		var player = new GameObject("Player");
		player.transform.position = new Vector3(0, 1, -20);
		player.transform.rotation = Quaternion.Euler(0, 90, 0);
		player.AddComponent<CharacterController>();

		var cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.transform.parent = player.transform;
		cam.transform.localPosition = new Vector3(0, 0.6f, 0);
		cam.transform.localRotation = Quaternion.identity;

		var scope = new GameObject("Scope Camera");
		var scopeCamera = scope.AddComponent<Camera>();
		scopeCamera.fieldOfView = 10;
		scope.transform.parent = player.transform;
		scope.transform.localPosition = new Vector3(0, 0.6f, 0);
		scope.transform.localRotation = Quaternion.identity;
		scope.SetActive(false);

		var rifleObject = new GameObject("Rifle");
		rifleObject.transform.parent = player.transform;
		rifleObject.transform.localPosition = new Vector3(0.2f, 0.4f, 0.5f);
		rifleObject.transform.localRotation = Quaternion.identity;
		var animation = rifleObject.AddComponent<Animation>();
		AddClip(animation, "shoot", 0.5f);
		AddClip(animation, "onlyrel", 1.0f);
		AddClip(animation, "reload", 2.0f);
		AddClip(animation, "idle", 1.0f);

		var startPoint = Child(rifleObject, "StartPoint", new Vector3(0, 0, 0.5f));
		Child(rifleObject, "Shoot", new Vector3(0, 0, 0.6f));
		var shell = Child(rifleObject, "Shell", new Vector3(0.1f, 0, 0));

		Sound(rifleObject, "Shot Sound", "RifleShot", 0.8f);
		Sound(rifleObject, "Reload Sound", "RifleReload", 0.6f);
		Sound(rifleObject, "Magazine Sound", "RifleMagazine", 0.7f);

		// The bullet-hole decal the rifle clones at the point it hits (a prefab in the original).
		var decal = new GameObject("BulletHole");
		decal.transform.position = new Vector3(0, -100, 0);

		var rifle = rifleObject.AddComponent<Rifle>();
		rifle.gilza = shell;
		rifle.cam = cam;
		rifle.cam2 = scope;
		rifle.StartPoint = startPoint;
		rifle.decal = decal.transform;

		var gui = player.AddComponent<Gui>();
		gui.instr = new Texture2D(256, 128) { name = "instructions" };

		for (int i = 1; i <= 7; i++)
		{
			float z = -15 + (i - 1) * 5;
			var target = new GameObject("target 0" + i);
			target.transform.position = new Vector3(30, 1.6f, z);
			target.AddComponent<BoxCollider>().size = new Vector3(0.2f, 2, 2);
			var targetAnimation = target.AddComponent<Animation>();
			// Forward carries the target out past x = 50, backward brings it back (Gui moves each one way only).
			AddClip(targetAnimation, "forward" + i, 2.0f).SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 30, 2, 55));
			AddClip(targetAnimation, "backward" + i, 2.0f).SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 55, 2, 30));

			var zone = new GameObject("collider" + i);
			zone.transform.position = new Vector3(0, 1, z);
			var trigger = zone.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = new Vector3(1.5f, 4, 3);

			var point = new GameObject("PathTarget" + i);
			point.transform.position = new Vector3(30, 0, z);
			point.AddComponent<PathTarget>();
		}

		var wall = new GameObject("Backstop");
		wall.transform.position = new Vector3(60, 5, 0);
		wall.AddComponent<BoxCollider>().size = new Vector3(1, 20, 100);
		wall.AddComponent<CursorLock>();
	}

	static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		var child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.localPosition = localPosition;
		child.transform.localRotation = Quaternion.identity;
		return child;
	}

	static void Sound(GameObject parent, string name, string tag, float length)
	{
		var sound = Child(parent, name, Vector3.zero);
		sound.tag = tag;
		var source = sound.AddComponent<AudioSource>();
		source.playOnAwake = false;
		source.clip = AudioClip.Create(name, (int)(length * 44100), 1, 44100, true, false);
	}

	static AnimationClip AddClip(Animation animation, string name, float length)
	{
		var clip = new AnimationClip();
		clip.name = name;
		clip.length = length;
		animation.AddClip(clip, name);
		return clip;
	}
}
