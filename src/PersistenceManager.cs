/*
 * Service component that becomes the static Instance when SetInstance is called. On destroy it
 * clears Instance only if it is still the registered one, and it reports itself as not persistent.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/Persistence/Persistence Manager")]
public class PersistenceManager : MonoBehaviour, IPersistenceManager, IService
{
    //-- Service
    #region Service
    public static PersistenceManager Instance { get; protected set; }

    public void SetInstance() {
        PersistenceManager.Instance = this;
    }

    public void Awake() {
    }

    public void Start() {
    }

    public void OnDestroy() {
        if(PersistenceManager.Instance == this) {
            PersistenceManager.Instance = null;
        }
    }

    public bool IsPersistent {
        get { return false; }
    }
    #endregion
}
