/*
 * Drives the sniper range scene through a Session, feeding it the text commands a player would
 * type and reading what it prints into shown. xUnit makes a new instance per test, so the
 * constructor resets the engine and the rifle's static scope flag and reloads the scene before
 * each one. Assertions count objects tagged Decal as bullet holes and check cameras, animations,
 * GUI draws and cursor lock.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The sniper range, run from the host's scene with typed commands as a player types them.
public class RangeTests
{
	/// <summary>
	/// Collects everything the session prints; tests search it for lines such as sound: Shot Sound.
	/// </summary>
	readonly StringWriter shown = new StringWriter();
	readonly Session session;

	public RangeTests()
	{
		Engine.Reset();
		// Static, so it is set here before every load; the scope test asserts that Z turns it
		// false.
		Rifle.ScopeOff = true;
		Gui.ShowGUI = false;
		Scenes.Register();
		Application.LoadLevel(RangeScene.Name);
		session = new Session(shown);
		session.Step();
	}

	void Type(params string[] commands)
	{
		foreach (string command in commands)
			session.Run(command);
	}

	static int Decals()
	{
		return GameObject.FindGameObjectsWithTag("Decal").Length;
	}

	[Fact]
	public void RifleFiresTwoRoundsThenOnlyAfterReload()
	{
		Type("goto collider2", "button Fire1", "wait 2");
		GameObject decal = GameObject.FindGameObjectsWithTag("Decal").Single();
		Assert.Equal("target 02", decal.transform.parent.name);
		Assert.Equal(29.9f, decal.transform.position.x, 3);
		Assert.Contains("sound: Shot Sound", shown.ToString());

		// Three presses leave two holes: the last press fires nothing until R reloads.
		Type("button Fire1", "wait 2", "button Fire1", "wait 2");
		Assert.Equal(2, Decals());

		Type("key R", "wait 3", "button Fire1", "wait 2");
		Assert.Equal(3, Decals());
		Assert.Contains("sound: Magazine Sound", shown.ToString());

		Type("key T");
		// T removes every hole in the range.
		Assert.Equal(0, Decals());
	}

	// Fired at the sky before the aim ray has hit anything, the rifle leaves no hole and still fires
	// its next round.
	[Fact]
	public void RifleFiredBeforeItsAimHitsAnythingLeavesNoHoleAndFiresAgain()
	{
		// The range built anew with the rifle pointing up, as its scene is loaded.
		System.Action<string> build = Engine.SceneBuilder;
		Transform startPoint = null;
		// Wraps the existing builder so the scene is built as usual, then turns the rifle's start
		// point straight up.
		Engine.SceneBuilder = name =>
		{
			build(name);
			startPoint = Object.FindObjectOfType<Rifle>().StartPoint.transform;
			startPoint.rotation = Quaternion.LookRotation(Vector3.up);
		};
		Application.LoadLevel(RangeScene.Name);
		Type("button Fire1", "wait 2");
		Assert.Equal(0, Decals());
		Assert.Contains("sound: Shot Sound", shown.ToString());

		// Pointed back down the range, the next round hits and leaves one hole.
		startPoint.localRotation = Quaternion.identity;
		Type("button Fire1", "wait 2");
		Assert.Equal(1, Decals());
	}

	[Fact]
	public void ScopeTogglesOnlyWhenNoShotRuns()
	{
		var main = GameObject.Find("Main Camera");
		Type("key Z", "wait 0.5");
		Assert.False(main.activeSelf);
		Assert.False(Rifle.ScopeOff);

		Type("button Fire2", "wait 0.5");
		Assert.True(main.activeSelf);

		// Z pressed while a shot runs is ignored: the main camera stays on and the scope stays
		// off.
		Type("button Fire1", "key Z", "wait 2");
		Assert.True(main.activeSelf);
		Assert.True(Rifle.ScopeOff);
	}

	[Fact]
	public void InstructionsShowInATriggerOnlyWithTheScopeOff()
	{
		Assert.Empty(Engine.GuiDrawn);
		Type("goto collider4");
		Assert.Contains("Box (50, 542, 256, 128) texture instructions", Engine.GuiDrawn);

		Type("key Z", "wait 0.5");
		Assert.Empty(Engine.GuiDrawn);
	}

	[Fact]
	public void TargetKeysMoveTheTargetOfTheCurrentPositionOnly()
	{
		var target = GameObject.Find("target 03").animation;
		Type("key F", "key B");
		Assert.False(target.isPlaying);

		// The target starts at x 30, so B does nothing there; F plays forward3 and ends it at x 55
		// after three seconds.
		Type("goto collider3", "key B");
		Assert.False(target.isPlaying);
		Type("key F");
		Assert.True(target.IsPlaying("forward3"));

		Type("wait 3");
		Assert.Equal(55, target.transform.position.x, 3);
		// At the far end F plays nothing; B brings it back to x 30 and leaves target 02 still.
		Type("key F");
		Assert.False(target.isPlaying);
		Type("key B");
		Assert.True(target.IsPlaying("backward3"));
		Assert.False(GameObject.Find("target 02").animation.isPlaying);
		Type("wait 3");
		Assert.Equal(30, target.transform.position.x, 3);
	}

	[Fact]
	public void CursorIsLockedUntilEscapeAndAClickLocksItAgain()
	{
		Assert.True(Screen.lockCursor);
		Type("key Escape");
		Assert.False(Screen.lockCursor);
		Type("frames 3");
		Assert.False(Screen.lockCursor);
		// A click on Backstop locks the cursor again.
		Type("click Backstop");
		Assert.True(Screen.lockCursor);
	}
}
