using UnityEngine;

/// <summary>
/// Character's progress through the level.
/// </summary>
public class CharacterLevelProgress : DMUIElement
{
    public GameObject markerPrefab = null;
	
	private ProceduralLevelManager _director;
	private DMUIElement[] _markers = null;
    private Character _character;

    private LevelTimer _levelTimer;
    /// <summary>
    /// When true, the exit door indicator has a valid target and may be shown
    /// while the level timer is running.
    /// </summary>
    private bool _exitDoorValid;
    /// <summary>
    /// When true, we're on the main path. When false, we're off the main path.
    /// </summary>
    private bool _isOnMainPath;
    
    /// <summary>
    /// Horizontal spread of the waypoint markers.
    /// </summary>
    public float horizontalSpread = 68.0f;
    
    /// <summary>
    /// Vertical spread of the waypoint markers (when on a branch path).
    /// </summary>
    public float verticalSpread = 35.0f;

    /// <summary>
    /// Looked up lazily and cached. Until the level manager singleton is initialized this returns
    /// null, and the lookup is retried on every access.
    /// </summary>
    private ProceduralLevelManager director
    {
        get
        {
            if(_director == null && SingletonMonoBehaviour<ProceduralLevelManager>.initialized)
            {
                _director = SingletonMonoBehaviour<ProceduralLevelManager>.instance;
            }
            return _director;
        }
    }

    /// <summary>
    /// Assembly the player is currently standing in.
    /// </summary>
    public ProceduralLevelManager.SpawnedAssembly currentAssembly
    {
        get;
        protected set;
    }

    /// <summary>
    /// Total number of progress waypoints for this level.
    /// </summary>
    public int waypointCount
    {
        get
        {
            // With no level manager, a fixed count of 10 is reported, so markers can still be laid
            // out.
            return (director) ? director.GetWaypointCount() : 10;
        }
    }

    /// <summary>
    /// Current progress waypoint the player has reached.
    /// </summary>
    /// <returns>Number from 0 - (waypointCount-1)</returns>
    public int currentWaypoint
    {
        get
        {
            return (director) ? director.GetPlayerWaypoint() : 0;
        }
    }

    /// <summary>
    /// The last main-path assembly the player stood in. It decides how the exit indicator behaves
    /// after stepping off the main path.
    /// </summary>
    private ProceduralLevelManager.SpawnedAssembly _lastMainPathAssembly
    {
        get;
        set;
    }

    public bool timerRunning
    {
        get
        {
            // False when there is no timer, or the timer is inactive or finished. The exit
            // indicator is hidden in every such case.
            return _levelTimer != null && _levelTimer.IsActive && !_levelTimer.IsFinished;
        }
    }

    public ExitDoorIndicator exitDoorIndicator
    {
        get;
        protected set;
    }

    protected override void Start ()
	{
		base.Start();

        GameObject iconPrefab = DMUIManager.LoadPrefab("Mission/Indicators/ExitDoorIndicator");
        GameObject iconGO = DMUIManager.instance.InstantiateElement(iconPrefab);
        iconGO.name = "ExitDoorIndicator";
        exitDoorIndicator = iconGO.GetComponent<ExitDoorIndicator>();

        // Only the level-start hook is registered here. The volume event subscription waits for
        // OnLevelStart.
        LevelFlow.Instance.RegisterStartEvent(OnLevelStart);
    }

    private void OnLevelStart(object sender, LevelFlowEventArgs e)
    {
        // Subscribe to this event here and not in Start, because ActivationVolume
        // will be reloaded for each level
        ActivationVolume.VolumeChangedEvent += OnActivationVolumeChanged;

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if(player != null)
        {
            _character = player.GetComponent<Character>();
        }

        _levelTimer = LevelTimer.Instance;
        
        // A null argument is allowed. UpdateWaypoints does not read it.
        UpdateAll(null);
    }

    private void Update()
    {
        // Re-evaluated every frame, so the indicator also hides as soon as the timer stops,
        // without a volume change.
        if(exitDoorIndicator)
        {
            if(_exitDoorValid && timerRunning)
            {
                exitDoorIndicator.Show();
            }
            else
            {
                exitDoorIndicator.Hide();
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removing a handler that was never added leaves a C# event unchanged, so this is harmless
        // if no level ever started.
        ActivationVolume.VolumeChangedEvent -= OnActivationVolumeChanged;
        
        if(LevelFlow.Instance != null)
        {
            LevelFlow.Instance.DeRegisterStartEvent(OnLevelStart);
        }

        if(exitDoorIndicator)
        {
            exitDoorIndicator.Dispose();
            exitDoorIndicator = null;
        }

        _director = null;
        _character = null;
        _levelTimer = null;

        currentAssembly = null;
        exitDoorIndicator = null;
    }

    private void UpdateCurrentAssembly()
    {
        if(director)
        {
            currentAssembly = director.GetCurrentPlayerAssembly();
        }
    }

    private void UpdateExitDoorIndicator()
    {
        bool validState = false;

        // If the indicator, character or assembly is missing, validState stays false and the
        // indicator is hidden.
        if(exitDoorIndicator && _character && currentAssembly != null)
        {
            if(currentAssembly.IsMainPath)
            {
                _isOnMainPath = true;
                _lastMainPathAssembly = currentAssembly;
                GameObject exitDoorGO = currentAssembly.tracker.ExitDoor;
                LevelGoalSearchable goalSearchable = currentAssembly.tracker.GoalSearchable;
                // A searchable level goal takes priority over the plain exit door as the target.
                if(goalSearchable && goalSearchable.Searchable)
                {
                    exitDoorIndicator.target = goalSearchable.Searchable.GetPromptIconBaseTransform(_character);
                    validState = true;
                }
                else if (exitDoorGO)
                {
                    exitDoorIndicator.target = exitDoorGO.transform;
                    validState = true;
                }
            }
            else if(_lastMainPathAssembly != null)
            {
                // we're off the map
                if(_isOnMainPath && _lastMainPathAssembly.variant.HasTag(AssemblyTag.Elev))
                {
                    // if we're *not* off the map because we snuck into a building to look for something,
                    // just point at the elevator we came in on
                    exitDoorIndicator.target = _character.State<CSElevator>().LastElevatorSyncTransform;
                    // Valid only when an elevator transform was recorded.
                    validState = (exitDoorIndicator.target != null);
                }
                else
                {
                    // if we're *not* on the main path, keep the marker where it was since we don't know
                    // if this hacking assembly had a goal marker in it or not (unlikely though, since the
                    // hacking assembly would need to be the entire level then)
                    validState = _exitDoorValid;
                }
                // Cleared after the first off-path update, so later off-path assemblies take the
                // else branch and keep the previous validity.
                _isOnMainPath = false;
            }
        }

        _exitDoorValid = validState;
    }
	
	private void SetActiveMarker(int iMarkerIndex)
    {
        // Any index outside 0..Length-1, such as -1, leaves every marker inactive.
        for(int i = 0; i < _markers.Length; ++i)
        {
            DMUIElement elem = _markers[i];
            if(elem != null)
            {
                bool active = (i == iMarkerIndex);
                // Secret markers are created inactive, so making one active shows nothing.
                if(active && !elem.gameObject.activeSelf)
                {
					 // Level contains 'Secr' assembly, Active marker generated but not launched
                     UnityEngine.Debug.LogError("CharacterLevelProgress: active progress marker will not be shown ('Secr' problem?)");
                }
                elem.SetChildVisible("Active", active);
                elem.SetChildVisible("Inactive", !active);
            }
            else
            {
                UnityEngine.Debug.LogError("CharacterLevelProgress: null progress marker in _markers array.");
            }
        }
    }

    private void CreateWaypointMarkers()
    {
        // The local copy means the level manager is queried once for the count.
        int waypointCount = this.waypointCount;
        int mainPathCount = 0;

        // Keep track of the waypoint branch state: the sequence goes true, false, true, false and so on.
        // Initialize it to 'false', so the start marker is  positioned above the main branch (2 marks from the end
        // being on a branch).
        bool onBranch = false;

        int lastBranchIndex = 0;

        _markers = new DMUIElement[waypointCount];

        // Markers start on the left side of the screen
        float startX = -((waypointCount - 1) * horizontalSpread / 2.0f);

        for (int i = 0; i < waypointCount; ++i)
        {
            // Without a level manager, every waypoint counts as main path.
            bool wpOnBranch = director != null
                && !director.isAssemblyOnMainPath(i);

            float y = (wpOnBranch) ? -verticalSpread : 0.0f; // one step down if we're on a branch path

            // This code is rife with assumptions.
            // It assumes that there are always 2 branch paths between each main path assembly.
            // It also assumes the ordering of main path and branch path assemblies are in the form
            // .. ***[****]***[****]*** ..
            // Every amalgamation of paths will not be that way
            // ie.
            // <Assembly> [indicates a branch path assembly]
            // <0> <1> [1a] <2> <3> [3a] [3b] [3c] <4> <5> <6> 

            int drawIndex = mainPathCount;
            if(wpOnBranch)
            {
                // The first branch waypoint in a pair reuses the last main marker's column, one
                // row down. The second goes one column right and resets onBranch, so a third
                // branch in a row starts a new pair. Example: <0> <1> [1a] [1b] <2> gives columns
                // 0, 1, 1, 2, 2.
                if(!onBranch) // going on a branch path
                {
                    if (mainPathCount == 0)
                    {
                        // Returns before the remaining markers are built. _markers is already
                        // non-null, so UpdateWaypoints will not call this again.
                        DMDebug.LogError("Branch assembly should not be first assembly in spawned assembly list?!?");
                        SetActiveMarker(-1);
                        return;
                    }

                    lastBranchIndex = mainPathCount - 1;
                    onBranch = true;
                }
                else // still on a branch path from the last waypoint
                {
                    ++lastBranchIndex;
                    onBranch = false;
                }
                drawIndex = lastBranchIndex;
            }
            else
            {
                onBranch = false;
                ++mainPathCount;
            }

            float x = startX + drawIndex * horizontalSpread;

            GameObject newMarker = Instantiate(markerPrefab) as GameObject;
            DMGameObject.AddChild(this, newMarker);
            DMGameObject.SetLayerRecursively(newMarker, gameObject.layer);
            newMarker.transform.localPosition = new Vector3(x, y, 0.0f);
            _markers[i] = newMarker.GetComponent<DMUIElement>();

            // If current waypoint is hidden assembly, hide its icon
            if (director != null && director.isAssemblySecret(i))
            {
                // Secret markers still get an array slot, so marker indices keep matching waypoint
                // indices.
                newMarker.SetActive(false);
            }
        }
    }

    private void UpdateWaypoints(ActivationVolumeEventArgs e)
    {
        if(_markers == null)
        {
            // Built once, on the first update. Later changes to waypointCount do not resize the
            // array.
            CreateWaypointMarkers();
        }

        int waypoint = currentWaypoint;

        if(currentAssembly != null)
        {
            if(currentAssembly.variant.HasTag(AssemblyTag.Elev))
            {
                // Exactly two activation volumes are required. Otherwise no marker is shown.
                if(currentAssembly.activation.Length != 2)
                {
                    DMDebug.LogError("elevator assembly {0} has {1} activation volumes, needs 2 activation volumes!", currentAssembly.definition.Identifier, currentAssembly.activation.Length);
                    SetActiveMarker(-1);
                    return;
                }

                GameObject highest = currentAssembly.activation[0];
                // Picks the volume with the larger world y, and activation[0] on a tie.
                if(currentAssembly.activation[1].transform.position.y > currentAssembly.activation[0].transform.position.y)
                {
                    highest = currentAssembly.activation[1]; // check this ActivationVolume instead
                }
                ActivationVolume av = highest.GetComponent<ActivationVolume>();
                bool playerInAV = av.CheckIfPlayerInVolume();

                // If player in the highest ActivationVolume, unless that's the only ActivationVolume (heli pad?), check next volume as well
                if(playerInAV && director.GetPlayerWaypoints().Count == 1)
                {
                    ++waypoint;
                }
            }
            else if(director != null && director.isAssemblySecret(waypoint))
            {
                --waypoint;
            }
        }
        else
        {
            // Can occur if player activation volumes aren't properly set up.
        }

        SetActiveMarker(waypoint);
    }

    private void OnActivationVolumeChanged(object sender, ActivationVolumeEventArgs e)
    {
        // Note that e can be null here in callbacks
        UpdateAll(e);
    }

    /// <summary>
    /// Update each of the components that tell us about our progress in the level.
    /// </summary>
    /// <param name="activationVolumeEventArgs"></param>
    private void UpdateAll(ActivationVolumeEventArgs activationVolumeEventArgs)
    {
        if(director == null)
        {
            return; // seems to be possible to call against null
        }

        // Order is important here. Our exit door indicator depends on us
        // knowing what waypoint we are at first.

        // Update what assembly we are in first

        UpdateCurrentAssembly();
        
        // Then update what waypoint we are on (which may have a ref certain level state
        // from the current assembly)

        UpdateWaypoints(activationVolumeEventArgs);

        // Lastly, update our exit door indicator which may relies on knowing what
        // our current assembly is, and whether we're on a main path.

        UpdateExitDoorIndicator();
    }
}
