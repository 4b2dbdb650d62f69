/*
 * On each level start, spawns one corpse prefab at a random PlayerCorpseSpawnPoint when the
 * passports model supplies a rival corpse user id.
 */
using UnityEngine;

public class PlayerCorpseSpawner : MonoBehaviour {

    public GameObject corpsePrefab;

    public void OnEnable () {
        // The handler is subscribed only if LevelFlow exists when this component is enabled;
        // otherwise no corpse is spawned while it stays enabled.
        if (LevelFlow.Instance != null)
        {
            LevelFlow.Instance.LevelStartEvent += OnLevelStart;
        }
    }

    public void OnDisable() {
        if (LevelFlow.Instance != null)
        {
            LevelFlow.Instance.LevelStartEvent -= OnLevelStart;
        }
    }

    void OnLevelStart (object sender, LevelFlowEventArgs e) {
        PickSpawnPoint();
    }

    void PickSpawnPoint () {
        var spawnPoints = DMGameObject.FindComponents<PlayerCorpseSpawnPoint>();

        if(spawnPoints.Length > 0) {
            var passports = GameStateManager.passportsModel;
            var userId = passports.GetRivalCorpseUserId();
            if(userId != null) {
                // The integer overload excludes the upper bound, so with three points the index is
                // 0, 1 or 2.
                var index = UnityEngine.Random.Range(0, spawnPoints.Length);
                var spawnPoint = spawnPoints[index];
                spawnPoint.Spawn(userId, corpsePrefab);
            }
        }
        else {
            Debug.LogWarning("No available PlayerCorpseSpawnPoint objects found in this level!");

            // With no spawn points, the error is also shown on the procedural level manager's
            // display if that manager is initialized.
            if(SingletonMonoBehaviour<ProceduralLevelManager>.initialized) {
                SingletonMonoBehaviour<ProceduralLevelManager>.instance.AddErrorDisplayText("No PlayerCorpseSpawnPoint in Level");
            }

        }
    }

}
