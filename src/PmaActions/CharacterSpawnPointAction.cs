/*
 * Gets a CharacterSpawnPoint through the inherited GetRefComponent and runs one chosen command on
 * it: request a spawn, or despawn the AI it last spawned and request a respawn. The action always
 * finishes on the same frame. If no spawn point is found, nothing happens.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace PmaActions
{
    [ActionCategory("Welvidex")]
    [Tooltip("Tell a spawn point object in the scene to execute an action.")]
    public class CharacterSpawnPointAction : RefBase<CharacterSpawnPoint>
    {
        [CheckForComponent( typeof( CharacterSpawnPoint ) )]
        [Tooltip("The spawn point game object that should execute the action.")]
        public FsmOwnerDefault SpawnPointObject;

        [Tooltip("What the spawn point should do.")]
        public Actions Action;

        public override void Reset()
        {
            SpawnPointObject = null;
            Action = Actions.None;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            CharacterSpawnPoint spawnPoint = GetRefComponent(SpawnPointObject);
            if (spawnPoint != null)
            {
                switch ( Action )
                {
                    // None is the Reset default, so an action left unconfigured logs an error
                    // instead of doing nothing quietly.
                    case Actions.None:
                        Debug.LogError("SpawnPointAction: No action specified.");
                        break;
                    case Actions.Spawn:
                        spawnPoint.RequestSpawn();
                        break;
                    case Actions.DespawnRespawnAI:
                        // This needs both a last spawn and an AIController on it; if either is
                        // missing, nothing is despawned or respawned.
                        if ( spawnPoint.LastSpawn != null )
                        {
                            AIController ai = spawnPoint.LastSpawn.GetComponent<AIController>();
                            if (ai != null)
                            {
                                // The despawn runs before the respawn request.
                                spawnPoint.Despawn(ai, false);
                                spawnPoint.RequestRespawn();
                            }
                        }
                        break;
                    // Every enum member has its own case, so only an integer cast outside the enum
                    // reaches this.
                    default:
                        break;
                }
            }

            Finish();
        }

        public enum Actions
        {
            None,
            Spawn,
            DespawnRespawnAI
        }
    }
}
