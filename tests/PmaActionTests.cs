using HutongGames.PlayMaker;
using PmaActions;
using UnityEngine;
using Xunit;

// The game's PlayMaker actions, each in a state of an FSM run by the PlayMaker stand-in against the game's components.
public class PmaActionTests
{
	public PmaActionTests()
	{
		Engine.Reset();
	}

	static PlayMakerFSM Fsm(string name)
	{
		return new GameObject(name).AddComponent<PlayMakerFSM>();
	}

	[Fact]
	public void PlayerGetObjectFindsThePlayerThenFinishes()
	{
		GameObject player = new GameObject("Hero");
		player.tag = "Player";
		FsmGameObject found = new FsmGameObject();
		PlayerGetObject action = new PlayerGetObject();
		action.PlayerObject = found;

		PlayMakerFSM fsm = Fsm("Script");
		fsm.AddState("Find", action);
		fsm.AddState("Done");
		fsm.AddTransition("Find", "FINISHED", "Done");
		Engine.Frame();

		Assert.Same(player, found.Value);
		Assert.Equal("Done", fsm.ActiveStateName);

		// With no player the variable is cleared.
		Object.DestroyImmediate(player);
		fsm.AddTransition("Done", "AGAIN", "Find");
		fsm.SendEvent("AGAIN");
		Engine.Frame();
		Assert.Null(found.Value);
	}
}
