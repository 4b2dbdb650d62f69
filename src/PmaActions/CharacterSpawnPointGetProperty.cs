/*
 * Reads one game-object property from a CharacterSpawnPoint into an FSM GameObject variable and
 * finishes at once. The spawn point comes from the inherited GetRefComponent. If none is found, or
 * the property is None, the variable is left unchanged. Of the switch cases, only LastSpawnAI
 * writes the variable, copying the spawn point's LastSpawn into it.
 */
using HutongGames.PlayMaker;

namespace PmaActions
{    [ActionCategory("Welvidex")]
    [Tooltip("Set a variable with the value of a spawn point's property.")]
    public class CharacterSpawnPointGetProperty : RefBase<CharacterSpawnPoint>
    {
        [CheckForComponent( typeof( CharacterSpawnPoint ) )]
        [Tooltip("The spawn point game object to get properties from.")]
        public FsmOwnerDefault SpawnPointObject;

        [Tooltip("Which game object property to return.")]
        public CharacterSpawnPointGameObjectProperties GameObjectProperty;

        [Tooltip("The game object variable to set with the property.")]
        [UIHint(UIHint.Variable)]
        public FsmGameObject GameObjectResult;

        public override void Reset()
        {
            SpawnPointObject = null;
            GameObjectProperty = CharacterSpawnPointGameObjectProperties.None;
            GameObjectResult = null;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            CharacterSpawnPoint spawnPoint = GetRefComponent(SpawnPointObject);
            if (spawnPoint != null)
            {
                switch (GameObjectProperty)
                {
                    // None is also the Reset default, so an unconfigured action leaves the result
                    // untouched and logs nothing.
                    case CharacterSpawnPointGameObjectProperties.None:
                        break;
                    case CharacterSpawnPointGameObjectProperties.LastSpawnAI:
                        SetGameObjectVariable(GameObjectResult, spawnPoint.LastSpawn, "SpawnPointGetProperty");
                        break;
                    default:
                        break;
                }
            }

            Finish();
        }
    }
}
