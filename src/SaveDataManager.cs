/*
 * Stores save slots in PlayerPrefs, one string per slot, and reports completion through per-slot
 * events. Slots must be registered with RegisterFile before use. Save and Load mark the slot
 * Pending and start a coroutine pump, and a shared flag lets only one pump read or write at a time
 * while the others wait a frame at a time. When a pump ends, OnSaveComplete or OnLoadComplete
 * stores the result and raises the slot's handlers. Saving also shows a loading indicator and
 * hides it after a one-second delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SaveDataEventArgs : EventArgs {
    public SaveDataResult Result;
    public int Slot;

    public SaveDataEventArgs(SaveDataResult result, int slot) {
        this.Result = result;
        this.Slot = slot;
    }
}

/// <summary>
/// Holds the static Instance typed as SaveDataManager; SetInstance sets it and OnDestroy clears it.
/// </summary>
public class SaveDataManager_Instance : MonoBehaviour {

    public static SaveDataManager Instance { get; protected set; }

}

[AddComponentMenu("Welvidex/Systems/Persistence/Save Data Manager")]
public class SaveDataManager : SaveDataManager_Instance, ISaveDataManager, IService
{
    public const float Timeout = 8.0f; //seconds
    /// <summary>
    /// While false, Log writes nothing and the load and completion messages are skipped.
    /// </summary>
    bool verbose = false;

    bool isActivityShowing = false;

	/// <summary>
	/// Set by whichever pump passes its wait loop first. Coroutines run on the main thread with no
	/// yield between the check and the set, so two pumps cannot pass together.
	/// </summary>
	bool mDataPumpActive = false;

	class SaveDataFile {
        string mData;

        public SaveDataFile(int slot) {
            Slot = slot;
            // Out-of-range slots are forced to 9. For example, slot 12 reads and writes the key
            // SaveData9 but is still stored under 12 in mFiles.
            if(Slot < 0 || Slot > 9) {
                Debug.LogError("SaveDataFile slots must be in the range from 0 to 9!");
                Slot = 9;
            }
        }

		public string Data {
            get {
                // Reads as an empty string when DMString reports the stored value unspecified, so
                // Reset's null is saved as an empty string.
                return DMString.IsUnspecified(mData)? string.Empty : mData;
            }
            set {
                mData = value;
            }
        }

		public int Slot { get ; protected set; }

		public string PlayerPrefsKey {
            get {
                // For slot 2 the key is SaveData2.
                return "SaveData" + Slot;
            }
        }

		public string PS3IconPath {
            get {
                return "/Media/Raw/Save/PS3/ICON0.png";
            }
        }

		public string PS3TitleStringId {
            get {
                return "PS3_TITLE_" + Slot;
            }
        }

		public string PS3SubTitleStringId {
            get {
                return "PS3_SUBTITLE_" + Slot;
            }
        }

		public string PS3DescriptionStringId {
            get {
                return "PS3_DESCRIPTION_" + Slot;
            }
        }

		public string PS3Filename {
            get {
                return "SAVEDAT" + Slot + ".DAT";
            }
        }

		public SaveDataResult Status { get; set; }

		public bool IsPending { get; set; }

		public bool IsComplete { get; set; }

		public bool IsLoaded { get; set; }

		public SaveDataEventHandler SaveCompleteEvent { get; set; }
        public SaveDataEventHandler LoadCompleteEvent { get; set; }

    }

    private Dictionary<int, SaveDataFile> mFiles = new Dictionary<int, SaveDataFile>();

    public bool IsInitialized {
        get;
        private set;
    }

    public void RegisterFile(int slot) {
        // Registering a slot again replaces its file, dropping its data, status and handlers.
        mFiles[slot] = new SaveDataFile(slot);
    }

    SaveDataFile GetFile(int slot) {
        if(mFiles.ContainsKey(slot)) {
            return mFiles[slot];
        }

        // An unregistered slot logs an error and returns null. Every caller checks for null and
        // then does nothing or returns a default.
        Debug.LogError("Failed to find SaveDataFile for slot: " + slot);
        return null;
    }

    public SaveDataResult GetStatus(int slot) {
        var file = GetFile(slot);
        return file != null? file.Status : SaveDataResult.Invalid;
    }

    public bool IsAnyPending {
        get {
            foreach(var file in mFiles.Values) {
                if(file.Status == SaveDataResult.Pending) {
                    return true;
				}
			}

			return false;
		}
	}

    public bool IsPending(int slot) {
        return GetStatus(slot) == SaveDataResult.Pending;
    }

    public bool IsComplete(int slot) {
        var status = GetStatus(slot);
        // A load that found no saved data ends as New, which this does not count as complete.
        return (status == SaveDataResult.Success || status == SaveDataResult.Fail);
    }

    public bool IsLoaded(int slot) {
        var file = GetFile(slot);
        return file != null? file.IsLoaded : false;
    }

    public void RegisterSaveCompleteEvent(int slot, SaveDataEventHandler handler) {
        var file = GetFile(slot);
        if(file != null) {
            file.SaveCompleteEvent += handler;
        }
    }

    public void RegisterLoadCompleteEvent(int slot, SaveDataEventHandler handler) {
        var file = GetFile(slot);
        if(file != null) {
            file.LoadCompleteEvent += handler;
        }
    }

    public string GetData(int slot) {
        var file = GetFile(slot);
        var data = string.Empty;
        if(file != null) {
            data = file.Data;
        }

        return data;
    }

    public void SetData(int slot, string data) {
        var file = GetFile(slot);
        if(file != null) {
            file.Data = data;
        }
    }

    public void Reset(int slot) {
        var file = GetFile(slot);
        if(file != null) {
            file.Data = null;
            Save(slot);
        }
    }

    public void Save(int slot) {
        var file = GetFile(slot);
        if(file != null) {
            VerifyInitialized();
            // Status becomes Pending at once, so IsPending is true before the coroutine runs. The
            // data itself is read later, when the pump reaches its write.
            file.Status = SaveDataResult.Pending;
            StartCoroutine(SaveDataPump(file));
        }
    }

    public void Load(int slot) {
        if(verbose) {
            Log(string.Format("Load From Slot {0}", slot));
        }

        var file = GetFile(slot);
        if(file != null) {
            VerifyInitialized();
            file.Status = SaveDataResult.Pending;
            StartCoroutine(LoadDataPump(file));
        }
    }

    //-- Service
    #region Service
    public bool IsPersistent {
        get { return true; }
    }

    public void SetInstance() {
        SaveDataManager_Instance.Instance = this;
    }

    public void Awake() {

    }

    public void Start() {

    }

    public void OnDestroy() {
        if(SaveDataManager_Instance.Instance == this) {
            SaveDataManager_Instance.Instance = null;
        }
    }

    void OnSaveComplete(SaveDataFile file, SaveDataResult result) {
        // Status is stored before the handlers run, so GetStatus gives them the final result.
        file.Status = result;

        if(verbose) {
            Log(string.Format("OnSaveComplete: {0}", result.ToString()));
        }

        if(file.SaveCompleteEvent != null) {
            file.SaveCompleteEvent(this, new SaveDataEventArgs(file.Status, file.Slot));
        }
    }

    void OnLoadComplete(SaveDataFile file, SaveDataResult result, String data) {

        if(verbose) {
            Log(string.Format("OnLoadComplete: {0}", result.ToString()));
        }

        // IsLoaded is set even when no data was found; the data then reads as an empty string.
        file.Data = data;
        file.IsLoaded = true;
        file.Status = result;

        if(file.LoadCompleteEvent != null) {
            file.LoadCompleteEvent(this, new SaveDataEventArgs(result, file.Slot));
        }
    }

    void SetActivityIndicator(bool visible) {
        // Shows the indicator only if it is not already shown and the frontend is not launching or
        // has loaded. Showing stops any pending delayed hide, so a new save within that second
        // keeps the indicator up.
        if(visible == true && isActivityShowing == false) {
            if(FrontendManager.IsLaunching == false || (FrontendManager.initialized && FrontendManager.instance.isLoaded)) {
                StopCoroutine("HideLoadingIndicatorRoutine");
                DMUIManager.instance.Show("LoadingIndicator");
                isActivityShowing = true;
            }
        }
        else if(visible == false && isActivityShowing == true) {
            isActivityShowing = false;
            // Started by name so the show branch can stop it with StopCoroutine using the same
            // name.
            StartCoroutine("HideLoadingIndicatorRoutine", 1.0f);
        }
    }

    IEnumerator HideLoadingIndicatorRoutine (float delay) {
        var startedAt = Time.realtimeSinceStartup;
        // Uses real time, so the one-second delay is not affected by the time scale.
        while((Time.realtimeSinceStartup - startedAt) < delay) {
            yield return null;
        }

        DMUIManager.instance.Hide("LoadingIndicator");
    }

    void Log(string msg) {
        if(verbose) {
            DMDebug.Log("[SaveDataManager at {1}] {0}", msg, Time.realtimeSinceStartup);
        }
    }

    void VerifyInitialized() {
        IsInitialized = true;
    }
    #endregion

    IEnumerator SaveDataPump (SaveDataFile file) {
		while (mDataPumpActive) {
			yield return 0;
		}

		mDataPumpActive = true;

        SetActivityIndicator(true);

        // Leaves a frame for the indicator to appear before the write, which runs without
        // yielding.
        yield return 0;

        // Write the data to player prefs.
        PlayerPrefs.SetString(file.PlayerPrefsKey, file.Data);
        PlayerPrefs.Save();

        yield return 0;

        SetActivityIndicator(false);

        // The save always reports Success; this pump produces no failure result.
        var result = SaveDataResult.Success;

        // The flag is cleared before the completion handlers run, so a save or load they start can
        // proceed without waiting.
        mDataPumpActive = false;

        OnSaveComplete(file, result);
    }

    IEnumerator LoadDataPump (SaveDataFile file) {
		while (mDataPumpActive) {
			yield return 0;
		}

		mDataPumpActive = true;

		// wait for the GUI to refresh.
		yield return new WaitForEndOfFrame();

		// Read the player prefs data.
		string data = null;

        // A missing key leaves data null, which makes the result New instead of Success.
        if(PlayerPrefs.HasKey(file.PlayerPrefsKey)) {
            data = PlayerPrefs.GetString(file.PlayerPrefsKey);
		}

		yield return new WaitForEndOfFrame();

        mDataPumpActive = false;

        var result = (data != null? SaveDataResult.Success : SaveDataResult.New);

		OnLoadComplete(file, result, data);
	}
}
