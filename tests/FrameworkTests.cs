/*
 * Tests the framework core in-process through the Engine harness: each test builds scenes through
 * a SceneBuilder callback, loads them with Application.LoadLevel and advances with Engine.Frame or
 * Engine.Run before asserting. BuildScenes and Registered are shared by the registry tests, which
 * compare the six registered services with the objects found in the scene. Table and Operation
 * give the definition tests ScriptableObject tables to hand the manager. The state machine tests
 * drive a Character from CharacterTests.MakeCharacter and a bare CharacterFSM whose logging states
 * record each enter and exit.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The framework core: the service registry as a boot scene holds it and across a level load, the
// definition database, and the state machine of a character.
public class FrameworkTests
{
	/// <summary>
	/// xUnit makes a new instance for every test, so Engine.Reset runs before each one and engine
	/// state does not carry over between tests.
	/// </summary>
	public FrameworkTests()
	{
		Engine.Reset();
	}

	/// <summary>
	/// The validity test uses this to give operations both an existing and a missing economy id.
	/// </summary>
	static OperationDef Operation(string id, string economy)
	{
		return new OperationDef { Identifier = id, EconomyDefinition = economy };
	}

	/// <summary>
	/// Creates the table as a ScriptableObject and lets the caller fill its Definitions before it
	/// reaches a manager; for example, Table&lt;LevelDefTable&gt;(t =&gt; t.Definitions = new[] {
	/// east }) yields a table holding one level.
	/// </summary>
	static T Table<T>(System.Action<T> fill) where T : DefinitionTable
	{
		T table = ScriptableObject.CreateInstance<T>();
		fill(table);
		return table;
	}

	// A boot scene's systems: the configuration, the registry and its six services (the definitions
	// under a "Systems" object, as a scene may group them), then a level scene that places the
	// registry and a definition manager again.
	static void BuildScenes(DefinitionTable[] tables)
	{
		// The list is cleared so that Boot and Level are the only scenes that can be loaded by
		// name.
		Engine.Scenes.Clear();
		Engine.Scenes.AddRange(new[] { "Boot", "Level" });
		// The builder is called with the scene name on each load; tables is captured, so every
		// build of Boot gets the same tables.
		Engine.SceneBuilder = name =>
		{
			if (name == "Boot")
			{
				new GameObject("Configuration").AddComponent<Configuration>();
				new GameObject("Services").AddComponent<Services>();
				GameObject systems = new GameObject("Systems");
				GameObject definitions = new GameObject("DefinitionManager");
				// The level test expects this Systems parent to be gone after the level load while
				// the manager under it stays registered and alive.
				definitions.transform.parent = systems.transform;
				definitions.AddComponent<DefinitionManager>().DefinitionTables = tables;
				new GameObject("StringTable").AddComponent<StringTable>();
				new GameObject("SaveDataManager").AddComponent<SaveDataManager>();
				new GameObject("GameStateManager").AddComponent<GameStateManager>();
				GameObject input = new GameObject("Input");
				input.AddComponent<DMInput>();
				// An empty map array is enough here, since the registry test only needs the
				// component to exist.
				input.AddComponent<InputMap>().Maps = new InputMapBase[0];
				// Props is registered by nothing; the level test expects it to be dropped by the
				// next load.
				new GameObject("Props");
			}
			else
			{
				// The level places a second registry and a second definition manager; after
				// loading it, only the boot registry is expected, and LevelDefinitions is gone.
				new GameObject("Services").AddComponent<Services>();
				new GameObject("LevelDefinitions").AddComponent<DefinitionManager>().DefinitionTables = new DefinitionTable[0];
			}
		};
	}

	static IService[] Registered()
	{
		// The order matches the types array in the first test, so index 1 is the definition
		// manager; comparing two calls checks that each interface still resolves to the same
		// object.
		return new IService[] { Services.Get<IStringTable>(), Services.Get<IDefinitionManager>(), Services.Get<ISaveDataManager>(),
			Services.Get<IGameStateManager>(), Services.Get<IDMInput>(), Services.Get<IInputMap>() };
	}

	[Fact]
	public void ServicesRegisterTheSceneServicesAndKeepThemAcrossALevelLoad()
	{
		BuildScenes(new DefinitionTable[0]);
		Application.LoadLevel("Boot");
		Engine.Frame();
		Services registry = Services.Instance;
		IService[] services = Registered();
		System.Type[] types = { typeof(StringTable), typeof(DefinitionManager), typeof(SaveDataManager), typeof(GameStateManager), typeof(DMInput), typeof(InputMap) };
		for (int i = 0; i < types.Length; i++)
		{
			// Each registered service has to be the very component found in the scene, not a copy.
			Assert.Same(Object.FindObjectOfType(types[i]), services[i]);
		}
		Assert.Same(services[1], DefinitionManager.Instance);

		// The level drops the boot scene's other objects (the definitions' parent too) and the
		// level's own copies of the registry and of a service.
		Application.LoadLevel("Level");
		Engine.Frame();
		Assert.Same(registry, Services.Instance);
		Assert.Null(GameObject.Find("Systems"));
		Assert.Null(GameObject.Find("Props"));
		Assert.Null(GameObject.Find("LevelDefinitions"));
		Assert.Single(Object.FindObjectsOfType(typeof(Services)));
		Assert.Equal(services, Registered());
		// The cast makes the null check use Unity's overloaded comparison, which treats destroyed
		// objects as null, so this checks that each service survived the load rather than just
		// that the references match.
		Assert.All(services, service => Assert.True((MonoBehaviour)service != null));
	}

	[Fact]
	public void DefinitionManagerIndexesItsTablesAndAnswersById()
	{
		GunDef pistol = new GunDef { Identifier = "GUN_PISTOL" };
		GunDefTable guns = Table<GunDefTable>(t => t.Definitions = new[] { pistol });
		BuildScenes(new DefinitionTable[] { guns });
		Application.LoadLevel("Boot");
		Engine.Frame();

		// Lookup works by the exact type and by base classes; an unknown id, or a type outside the
		// gun's hierarchy such as LevelDef, gives null.
		Assert.Same(pistol, DefinitionManager.Get<GunDef>("GUN_PISTOL"));
		// A gun is an inventory item: it is found under its base classes up to InventoryItemDef.
		Assert.Same(pistol, DefinitionManager.Get<WeaponDef>("GUN_PISTOL"));
		Assert.Same(pistol, DefinitionManager.Get<InventoryItemDef>("GUN_PISTOL"));
		Assert.Null(DefinitionManager.Get<GunDef>("GUN_NONE"));
		Assert.Null(DefinitionManager.Get<LevelDef>("GUN_PISTOL"));
	}

	[Fact]
	public void DefinitionsWithABlankMissingOrRepeatedIdOrAMissingReferenceAreInvalid_AndTablesComeAndGo()
	{
		EconomyDefTable economy = Table<EconomyDefTable>(t => t.Definitions = new[] { new EconomyDef { Identifier = "ECONOMY" } });
		OperationDefTable operations = Table<OperationDefTable>(t => t.Definitions = new[] { Operation("OP_EAST", "ECONOMY") });
		// The id is padded with spaces, yet it is found below as EAST_1, so ids are trimmed when
		// they are indexed.
		LevelDef east = new LevelDef { Identifier = " EAST_1 " };
		LevelDefTable levels = Table<LevelDefTable>(t => t.Definitions = new[] { east });
		// The operations table comes before the economy table it refers to, yet the manager
		// reports valid, so references are not checked in table order.
		BuildScenes(new DefinitionTable[] { levels, operations, economy });
		Application.LoadLevel("Boot");
		Engine.Frame();
		DefinitionManager manager = DefinitionManager.Instance;
		Assert.True(manager.AreDefinitionsValid);
		Assert.Same(east, DefinitionManager.Get<LevelDef>("EAST_1"));

		LevelDef copy = new LevelDef { Identifier = "EAST_1" };
		// A repeated id makes AddTable return false, and the EAST_1 already loaded is kept.
		Assert.False(manager.AddTable(Table<LevelDefTable>(t => t.Definitions = new[] { copy })));
		Assert.Same(east, DefinitionManager.Get<LevelDef>("EAST_1"));
		// A blank id fails too, and from then on AreDefinitionsValid reads false even though the
		// earlier definitions still resolve.
		Assert.False(manager.AddTable(Table<LevelDefTable>(t => t.Definitions = new[] { new LevelDef { Identifier = " " } })));
		Assert.False(manager.AreDefinitionsValid);

		LevelDef west = new LevelDef { Identifier = "WEST_2", PreconditionLevel = "EAST_1", OperationDefinition = "OP_EAST" };
		LevelDefTable more = Table<LevelDefTable>(t => t.Definitions = new[] { west });
		// WEST_2 refers to the loaded EAST_1 and OP_EAST, so the add succeeds; RemoveTable then
		// takes its definitions out of lookup and IsTableLoaded no longer reports the table.
		Assert.True(manager.AddTable(more));
		Assert.Same(west, DefinitionManager.Get<LevelDef>("WEST_2"));
		Assert.True(manager.IsTableLoaded(more));
		manager.RemoveTable(more);
		Assert.Null(DefinitionManager.Get<LevelDef>("WEST_2"));
		Assert.False(manager.IsTableLoaded(more));

		// A reference to a missing definition fails the table that holds it.
		Assert.False(manager.AddTable(Table<LevelDefTable>(t => t.Definitions = new[] { new LevelDef { Identifier = "WEST_1", PreconditionLevel = "NOWHERE", OperationDefinition = "OP_EAST" } })));
		// An operation naming an undefined economy fails in the same way as a level naming a
		// missing precondition.
		Assert.False(manager.AddTable(Table<OperationDefTable>(t => t.Definitions = new[] { Operation("OP_WEST", "NO_ECONOMY") })));
	}

	[Fact]
	public void CharacterStatesStackAndOnlyTheTopRunsUntilItCompletes()
	{
		Character guard = CharacterTests.MakeCharacter("Guard", Vector3.zero, "hit_react_dizzy");
		// One frame lets the character start, leaving CSIdle as both the base and the top state.
		Engine.Frame();
		CSIdle idle = guard.State<CSIdle>();
		Assert.Same(idle, guard.CurrentState);

		CSStunned stunned = guard.State<CSStunned>();
		CSDizzy dizzy = guard.State<CSDizzy>();
		// Push stacks a state over the others without changing CurrentState, which stays the base
		// idle state; TopState is the last state pushed.
		stunned.Push(0.5f, 0f, null, null);
		dizzy.Push();
		Assert.Same(dizzy, guard.TopState);
		Assert.Same(idle, guard.CurrentState);
		// Only the top state runs: the stun does not end while the dizzy lies over it.
		Engine.Run(1f);
		Assert.Same(dizzy, guard.TopState);
		Assert.True(stunned.IsActive());
		// TimeActive passes 0.9 during the second run, so time is still counted for a covered
		// state even though it is not run to its end.
		Assert.True(stunned.TimeActive > 0.9f);

		// Finishing the top state pops it and marks it complete, uncovering the stun; the guard
		// reads Alert at this point.
		dizzy.Finish();
		Assert.Same(stunned, guard.TopState);
		Assert.True(dizzy.IsComplete());
		Assert.Equal(Character.AlertStates.Alert, guard.AlertState);
		// On the next frame the uncovered stun is gone too, its TimeActive is back to zero, and
		// the idle animation plays.
		Engine.Frame();
		Assert.Same(idle, guard.TopState);
		Assert.Equal(0f, stunned.TimeActive);
		Assert.True(guard.GetComponent<CharacterAnim>().AnimationComponent.IsPlaying("idle"));

		// Activate replaces the whole stack.
		dizzy.Push();
		// The pushed dizzy and the base idle both end up inactive, and the dizzy's phase returns
		// to None.
		guard.State<CSCrouch>().Activate();
		Assert.Same(guard.State<CSCrouch>(), guard.TopState);
		Assert.False(dizzy.IsActive());
		Assert.False(idle.IsActive());
		Assert.Equal(CSDizzy.Phase.None, dizzy.CurrentPhase);
	}

	// States that want to be active when told so and note what the machine does to them.
	class Wish : Character.CharacterFSM.CharState
	{
		/// <summary>
		/// ShouldActivate returns this, so the test decides which states PriorityActivate may
		/// choose.
		/// </summary>
		public bool Wants;
		public readonly List<string> Log;

		public Wish(FSM fsm, Character character, List<string> log) : base(fsm, character)
		{
			Log = log;
		}

		public override bool ShouldActivate()
		{
			return Wants;
		}

		protected override void Enter(FSM.FSMState previousState)
		{
			// Entries read like "Low enters from none", and a null state is written as none; the
			// test compares the list word for word.
			Log.Add(GetType().Name + " enters from " + (previousState == null ? "none" : previousState.GetType().Name));
		}

		protected override void Exit(FSM.FSMState newState)
		{
			Log.Add(GetType().Name + " exits to " + (newState == null ? "none" : newState.GetType().Name));
		}
	}

	/// <summary>
	/// High and Low differ only in their type names, which the log uses and by which RegisterState
	/// tells them apart.
	/// </summary>
	class High : Wish
	{
		public High(FSM fsm, Character character, List<string> log) : base(fsm, character, log)
		{
		}
	}

	class Low : Wish
	{
		public Low(FSM fsm, Character character, List<string> log) : base(fsm, character, log)
		{
		}
	}

	[Fact]
	public void PriorityActivatesTheFirstStateThatWantsToAndLeavesAnActiveOneRunning()
	{
		Character guard = CharacterTests.MakeCharacter("Guard", Vector3.zero, "hit_react_dizzy");
		List<string> log = new List<string>();
		Character.CharacterFSM fsm = new Character.CharacterFSM();
		High high = (High)fsm.RegisterState(new High(fsm, guard, log));
		Low low = (Low)fsm.RegisterState(new Low(fsm, guard, log));
		// Registering a second High returns the High already registered, so the machine keeps one
		// state per type.
		Assert.Same(high, fsm.RegisterState(new High(fsm, guard, log)));
		List<FSM.FSMState> priority = new List<FSM.FSMState> { high, low };

		// With no state wanting, nothing activates. When Low wants, it enters from none. When High
		// also wants, it takes over because it is first in the list, and Low exits. The repeated
		// call with High already current logs nothing, which leaves exactly three entries.
		fsm.PriorityActivate(priority);
		Assert.Null(fsm.CurrentState);
		low.Wants = true;
		fsm.PriorityActivate(priority);
		high.Wants = true;
		fsm.PriorityActivate(priority);
		fsm.PriorityActivate(priority);
		Assert.Same(high, fsm.CurrentState);
		Assert.Equal(new[] { "Low enters from none", "Low exits to High", "High enters from Low" }, log);

		// High stays current after SetInterruptible; once it no longer wants, the next call moves
		// to Low and PreviousBaseState records High.
		high.SetInterruptible();
		Assert.Same(high, fsm.CurrentState);
		high.Wants = false;
		fsm.PriorityActivate(priority);
		Assert.Same(low, fsm.CurrentState);
		Assert.Same(high, fsm.PreviousBaseState);
	}

	// A test scene's menu of levels: a submenu entry opens its menu (with Back), and a level entry
	// loads its scene.
	[Fact]
	public void TestLevelsMenuOpensItsSubmenuAndLoadsTheChosenScene()
	{
		// The builder only records names, so a scene load shows up as an entry in built.
		List<string> built = new List<string>();
		Engine.Scenes.Add("Level1");
		Engine.SceneBuilder = built.Add;
		GameObject subObject = new GameObject("Tests");
		TestLevelsMenu sub = subObject.AddComponent<TestLevelsMenu>();
		sub.LevelInfos = new[] { new TestLevelsMenu.TestLevelInfo { DisplayName = "Level 1", ScenePath = "Test/Level1" } };
		TestLevelsMenu root = new GameObject("Menu").AddComponent<TestLevelsMenu>();
		root.IsRootMenu = true;
		// An empty ScenePath with a SubMenu makes this entry open the Tests object instead of
		// loading a scene.
		root.LevelInfos = new[] { new TestLevelsMenu.TestLevelInfo { DisplayName = "Tests", ScenePath = "", SubMenu = subObject } };
		Engine.Frame();
		Assert.Contains(Engine.GuiDrawn, line => line.StartsWith("Box") && line.EndsWith("Main Menu"));
		Assert.Contains(Engine.GuiDrawn, line => line.EndsWith("Quit"));
		// By the first frame the submenu object has been made inactive, while the root draws its
		// Main Menu box and Quit.
		Assert.False(subObject.activeSelf);

		Engine.ClickGui("Tests");
		// Two frames run after the click before the submenu is checked for being active and
		// drawing Back.
		Engine.Frame();
		Engine.Frame();
		Assert.True(subObject.activeSelf);
		Assert.Contains(Engine.GuiDrawn, line => line.EndsWith("Back"));

		Engine.ClickGui("Level 1");
		Engine.Frame();
		// The entry's ScenePath is Test/Level1, yet the builder is called with Level1 alone.
		Assert.Equal(new[] { "Level1" }, built);
	}
}
