/*
 * Queues HUD notifications raised by gameplay (pickups, locked or unlocked objects, charges
 * needed, level goals, collectable files) and shows them one at a time through DMUIManager popups.
 * The public Add methods keep only player-owned events and pass them to AddEventData. AddEventData
 * takes a record from a free pool, fills in its prefab path, icon, text, duration and sound
 * through the Get helpers, and appends it to the active queue. Each frame, Update calls
 * DisplayNextEventObject when no popup is showing; it takes the queue head, drops records with
 * nothing to show, waits DisplayPause seconds, fills the chosen popup layout and marks the record
 * shown. A shown record is moved back to the free pool on the next pass, and coroutines animate
 * set counters, a set-complete layout swap and a sliding texture flash on the popup already on
 * screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Welvidex/Menus/Hud/Events Menu Controller")]
internal class EventsMenuController : MonoBehaviour
{
    public float DisplayTime = 0.5f;
    /// <summary>
    /// Delay in seconds between a displayable event reaching the queue head and its popup
    /// appearing; DisplayNextEventObject turns it into the absolute time held in mPauseTime.
    /// </summary>
    public float DisplayPause = 0.2f;

    /// <summary>
    /// Sprite names used as icons. DefaultIcon is the fallback when an event yields no icon; the
    /// others are chosen by event or pickup kind in GetIcon and DisplayNextEventObject.
    /// </summary>
    public string DefaultIcon;
    public string LockedDoorIcon;
    public string LevelGoalIcon;
    public string ChargeIcon;
    public string BlueprintIcon;
    public string DossierIcon;
    public string PassportIcon;
    public string AmmoIcon;
    public string HealthIcon;
    public string ThreatIcon;


    /// <summary>
    /// Played by CR_IncreaseSetCount when a collectable set counter ticks up, if assigned.
    /// </summary>
    public AudioSet increaseDigitSound;

    /// <summary>
    /// DMUIManager resource paths of the popups. Each event's PrefabPath holds one of these, and
    /// the display code compares against them to pick a layout.
    /// </summary>
    private readonly string LaunchPlanBannerPath = "Mission/HUD/LaunchPlanBanner";
    private readonly string PickupPopupPath = "Mission/HUD/PickupPopup";
    private readonly string CollectableCompletePopupPath = "Mission/HUD/CollectableCompletePopup";
    private readonly string RivalLootPopup = "Mission/HUD/RivalLootPopup";

    /// <summary>
    /// Queue of waiting or showing events, read from index 0 so events appear in the order they
    /// were added; mFreeEvents holds recycled records that AddEventData reuses instead of
    /// allocating.
    /// </summary>
    private List<EventData> mActiveEvents = new List<EventData>(5);
    private List<EventData> mFreeEvents = new List<EventData>(5);

    /// <summary>
    /// Popup currently on screen; while it reports showing, Update does not advance the queue.
    /// </summary>
    private DMUIElement mCurrentDisplayed;
    /// <summary>
    /// Absolute Time.time at which the head event may be shown; zero means the wait has not started
    /// yet.
    /// </summary>
    private float mPauseTime;

    #region public

    /// <summary>
    /// Set by the first instance to Awake and cleared in its OnDestroy; later instances log an
    /// error and leave it unchanged.
    /// </summary>
    public static EventsMenuController Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Read from GameStateManager on each access, so money totals reflect the balance at display
    /// time.
    /// </summary>
    private PlayerInventoryModel inventoryModel
    {
        get { return GameStateManager.playerInventoryModel; }
    }

    /// <summary>
    /// Ignores items whose definition suppresses pickup events, and reports only pickups by an
    /// object carrying a PlayerController. A launch plan item skips the queue and shows its banner
    /// at once.
    /// </summary>
    public void AddPickupEvent(GameObject owner, InventoryItem item)
    {
        if (item.Definition != null && item.Definition.SuppressPickupEvent)
            return;

        if (owner.GetComponent<PlayerController>() != null)
        {
            // Launch plan banners bypass mActiveEvents, so they are neither delayed by
            // DisplayPause nor ordered with other events.
            if ((item.Definition is InventoryItemDef) && PlayerInventoryModel.IsLaunchPlan(item.Definition))
            {
                string message = DMUIElement.GetUpperString("LAUNCH_DATA_COLLECTED");
                BannerPanelLaunchPlan.ShowLaunchPlanBanner(LaunchPlanBannerPath, message, null);
            }
            else
            {
                AddEventData(owner, item, EventTypes.Pickup);
            }
        }
    }

    /// <summary>
    /// Queued as Destruct, which gives the charge icon and the sabotage sound.
    /// </summary>
    public void AddChargesNeededEvent(GameObject owner, Interactable obj)
    {
        if (owner.GetComponent<PlayerController>() != null)
        {
            AddEventData(owner, obj, EventTypes.Destruct);
        }
    }

    /// <summary>
    /// Queued as Use; GetIcon gives LockedDoorIcon when the object is a Door or Elevator.
    /// </summary>
    public void AddLockedEvent(GameObject owner, Interactable obj)
    {
        if (owner.GetComponent<PlayerController>() != null)
        {
            AddEventData(owner, obj, EventTypes.Use);
        }
    }

    /// <summary>
    /// Also queued as Use, so the item's own icon and texts are used.
    /// </summary>
    public void AddUnlockedEvent(GameObject owner, InventoryItem item)
    {
        if (owner.GetComponent<PlayerController>() != null)
        {
            AddEventData(owner, item, EventTypes.Use);
        }
    }

    /// <summary>
    /// Level goals are queued without an owner check; GetText gives them text only once the goal is
    /// complete.
    /// </summary>
    public void AddLevelGoalEvent(LevelGoal goal)
    {
        AddEventData(null, goal, EventTypes.Goal);
    }

    /// <summary>
    /// Routed to CollectableCompletePopupPath by GetPrefabPath; the display loop pops records with
    /// that path without showing a popup.
    /// </summary>
    public void AddCollectableFileEvent(GameObject owner, InventoryItem item)
    {
        if (owner.GetComponent<PlayerController>() != null)
        {
            AddEventData(owner, item, EventTypes.CollectableFile);
        }
    }

    public void AddPassportRetrievedEvent(GameObject owner, PassportScore score)
    {

    }

    #endregion

    #region Monobehaviours

    /// <summary>
    /// Registers the singleton and preloads three popups through DMUIManager.InitReference; the
    /// collectable complete popup is not preloaded.
    /// </summary>
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            SingletonMonoBehaviour<DMUIManager>.instance.InitReference(LaunchPlanBannerPath);
            SingletonMonoBehaviour<DMUIManager>.instance.InitReference(PickupPopupPath);
            SingletonMonoBehaviour<DMUIManager>.instance.InitReference(RivalLootPopup);
        }
        else
        {
            Debug.LogError("EventsMenuController: Multiple instances in level.");
        }
    }

    public void Start()
    {

    }

    /// <summary>
    /// Advances the queue only when nothing is displayed or the current popup has finished, so
    /// popups never overlap. Because of the pause, one event may take several frames to appear.
    /// </summary>
    public void Update()
    {
        if (mCurrentDisplayed == null || !mCurrentDisplayed.showing)
        {
            DisplayNextEventObject();
        }
    }

    /// <summary>
    /// Releases the singleton only if it is this instance, then resets every queued and pooled
    /// record so none keeps references to items, sounds or strings.
    /// </summary>
    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        foreach (EventData data in mActiveEvents)
        {
            data.Reset();
        }

        foreach (EventData data in mFreeEvents)
        {
            data.Reset();
        }

        mActiveEvents.Clear();
        mFreeEvents.Clear();

        mCurrentDisplayed = null;
    }

    #endregion

    #region Private

    /// <summary>
    /// Takes the last free record, or allocates one, and fills it by calling the Get helpers in
    /// order. GetPrefabPath must run before GetDuration because the rival loot duration override
    /// reads data.PrefabPath. The record joins the end of the queue.
    /// </summary>
    private void AddEventData(GameObject owner, object obj, EventTypes type)
    {
        EventData data = null;

        // Get a free event data
        if (mFreeEvents.Count > 0)
        {
            // Taking the tail keeps reuse cheap; List.Remove finds the record by reference.
            data = mFreeEvents[mFreeEvents.Count - 1];
            mFreeEvents.Remove(data);
        }

        // Create one if no free event data
        if (data == null)
        {
            data = new EventData();
        }

        // A recycled record was shown before being freed, so its Shown flag is cleared here.
        data.Shown = false;
        data.Type = type;

        // Fill out event data
        GetPrefabPath(data, owner, obj, type);
        GetIcon(data, owner, obj, type);
        GetText(data, owner, obj, type);
        GetDuration(data, owner, obj, type);
        GetSound(data, owner, obj, type);

        // Store event data
        mActiveEvents.Add(data);

        // Only inventory items are kept on the record; the display code uses it to detect
        // dossiers, money pickups and collectable files.
        if (obj is InventoryItem)
        {
            data.item = obj as InventoryItem;
        }
    }

    /// <summary>
    /// Peeks at the queue head without removing it; returns null when the queue is empty.
    /// </summary>
    private EventData GetEventData()
    {
        EventData data = null;

        if (mActiveEvents.Count > 0)
        {
            data = mActiveEvents[0];
        }

        return data;
    }

    /// <summary>
    /// Moves the queue head to the free pool and clears its strings so a recycled record never
    /// shows stale text; does nothing on an empty queue.
    /// </summary>
    private void PopEventData()
    {
        EventData data = null;

        if (mActiveEvents.Count > 0)
        {
            data = mActiveEvents[0];
            data.IconName = null;
            data.DisplayText = null;
            data.MessageBoxText = null;
            mActiveEvents.Remove(data);
            mFreeEvents.Add(data);
        }
    }

    /// <summary>
    /// Drops a head that was already shown, skips records with nothing to display or with the
    /// collectable complete path, and starts or checks the DisplayPause wait. It then shows the
    /// popup, plays the sound and marks the record shown. The record stays at the head until a
    /// later call pops it.
    /// </summary>
    private void DisplayNextEventObject()
    {
        // Cleared first so Update keeps calling this method every frame until a popup is actually
        // shown.
        mCurrentDisplayed = null;

        EventData data = GetEventData();
        if (data == null)
            return;

        // A shown head finished displaying on an earlier pass, so it is popped and the next record
        // is taken in the same call.
        if (data.Shown)
        {
            PopEventData();
            data = GetEventData();
        }

        // Local copies of the record fields, so the skip loop can blank them without changing the
        // record.
        string d_PrefabPath = null;
        string d_IconName = null;
        string d_DisplayText = null;
        string d_MessageBoxText = null;
        int d_Money = 0;
        AudioSet d_Sound = null;
        float d_duration = 1;

        // Loops until it finds a record with something to show or the queue runs out. DefaultIcon
        // usually fills an empty icon, so the loop normally ends after one record unless that
        // record is discarded below.
        while (data != null && (DMString.IsUnspecified(d_IconName) && DMString.IsUnspecified(d_DisplayText) && DMString.IsUnspecified(d_MessageBoxText)))
        {
            d_PrefabPath = data.PrefabPath;
            d_IconName = data.IconName;
            d_DisplayText = data.DisplayText;
            d_MessageBoxText = data.MessageBoxText;
            d_Money = data.Money;
            d_Sound = data.Sound;
            d_duration = data.Duration;

            // Any item whose name contains DOSSIER shows DossierIcon, whatever GetIcon chose.
            if (data.item != null && data.item.name.Contains("DOSSIER"))
            {
                d_IconName = DossierIcon;
            }

            // Falls back to DefaultIcon; if that is also empty, all three fields stay unspecified
            // and the record is discarded below.
            if (!DMString.IsSpecified(d_IconName))
            {
                d_IconName = DefaultIcon;
            }

            // Graciously remove nothing messages
            if ((DMString.IsUnspecified(d_IconName) && DMString.IsUnspecified(d_DisplayText) && DMString.IsUnspecified(d_MessageBoxText))
                || d_PrefabPath == CollectableCompletePopupPath)
            {
                // Discarding pops the head and moves to the next record; the locals are blanked so
                // the loop condition holds again for it.
                PopEventData();
                data = GetEventData();

                // Ignore current data
                d_IconName = null;
                d_DisplayText = null;
                d_MessageBoxText = null;
                d_Sound = null;
            }
        }

        // Special behaviour for Level Goals
        if (d_IconName != null || (data != null && DMString.IsSpecified(data.DisplayText)))
        {
            // Two-step wait. With DisplayPause 0.2 and Time.time 10.0, the first call stores 10.2,
            // and the first later call after 10.2 shows the event. mPauseTime returns to zero
            // after showing, so the next event waits again.
            if (mPauseTime == 0)
            {
                mPauseTime = Time.time + DisplayPause;
            }
            else if (mPauseTime < Time.time)
            {
                // Display text on screen
                if (DMString.IsSpecified(d_DisplayText))
                {
                    // Show returns the popup element, whose children are then filled by name; the
                    // branches below pick the layout by prefab path and event type.
                    DMUIElement current = SingletonMonoBehaviour<DMUIManager>.instance.Show(d_PrefabPath);

                    // Set Message Info
                    if (d_PrefabPath == PickupPopupPath && data.Type == EventTypes.Pickup)
                    {
                        // Layout 1 : TEXT
                        if (DMString.IsUnspecified(data.MessageBoxText))
                        {
                            // Exactly one layout child is made visible; the single-line layout is
                            // used when the pickup has no message text.
                            current.SetChildVisible("Layout 1 Line", true);
                            current.SetChildVisible("Layout 2 Lines", false);
                            current.SetChildVisible("Layout 2 Lines Complete", false);
                            current.SetChildVisible("Layout 3 Lines", false);

                            current.SetLabel("L1 Title", d_DisplayText);

                            if (DMString.IsSpecified(d_IconName))
                            {
                                // The single-line layout uses the small variant of the icon
                                // sprite, named by appending _Small.
                                string m_IconName = d_IconName + "_Small";
                                current.SetSprite("L1 Icon", m_IconName);
                            }

                            // The money row appears only for a positive amount.
                            bool d_Money_Display = d_Money > 0;
                            current.SetChildVisible("L1 Money", d_Money_Display);

                            if (d_Money_Display)
                            {
                                current.SetLabel("L1 Added Money Label", "+" + NumberFormatter.FormatSoftCurrency(d_Money));

                                // The bank label starts at the balance minus this pickup and
                                // counts to the current balance. With Money 500 and d_Money 50, it
                                // shows 450 and then moves to 500.
                                BankMoneyLabel moneyLabel = current.GetChild<BankMoneyLabel>("L1 Total Money Label");
                                if (moneyLabel)
                                {
                                    int money = inventoryModel.Money;
                                    moneyLabel.SetValue(money - d_Money);
                                    moneyLabel.targetValue = money;
                                }
                            }
                        }
                        // Layout 2 : TEXT 2 : TEXT 3
                        else
                        {
                            // Money pickups use the three-line layout and other items the two-line
                            // one; keyPrefix selects the matching child names.
                            bool isMoney = false;

                            if (data.item != null && data.item is MoneyPickup)
                            {
                                isMoney = true;
                            }

                            current.SetChildVisible("Layout 1 Line", false);
                            current.SetChildVisible("Layout 2 Lines Complete", false);
                            current.SetChildVisible("Layout 2 Lines", !isMoney);
                            current.SetChildVisible("Layout 3 Lines", isMoney);

                            string keyPrefix = isMoney ? "L3 " : "L2 ";

                            current.SetLabel(keyPrefix + "Title", d_DisplayText);
                            current.SetLabel(keyPrefix + "Description", d_MessageBoxText);

                            if (DMString.IsSpecified(d_IconName))
                            {
                                current.SetSprite(keyPrefix + "Icon", d_IconName);
                            }

                            // Collectable file pickup
                            bool isCollectableFile = data.item is CollectableFilePickup;
                            // The count row belongs to the two-line layout and is shown only for
                            // collectable file pickups.
                            current.SetChildVisible("L2 Count", isCollectableFile);

                            if (isCollectableFile)
                            {
                                CollectableFileModel fileModel = GameStateManager.collectableFileModel;

                                // GetSetFound already counts this pickup, so the label first shows
                                // one less and CR_IncreaseSetCount ticks it up after 0.6 s. With 3
                                // of 5 found, it shows 2/5 and then 3/5.
                                int numFound = fileModel.GetSetFound((data.item) as CollectableFilePickup);
                                int numTotal = fileModel.GetSetTotal((data.item) as CollectableFilePickup);

                                current.SetLabel("L2 Count", numFound - 1 + "/" + numTotal);
                                StartCoroutine(CR_IncreaseSetCount(current, "L2 Count", numFound + "/" + numTotal, 0.6f));
                                // When this pickup completes the set, the popup is lengthened by
                                // half its duration, and CR_CompletedSet swaps to the complete
                                // layout after that half. A 3.6 s pickup popup becomes 5.4 s, with
                                // the swap at 1.8 s.
                                bool completedSet = numFound == numTotal;
                                if (completedSet)
                                {
                                    float ext = d_duration / 2;

                                    //Run flashy transition
                                    StartCoroutine(CR_CompletedSet(current, ext));

                                    d_duration += ext;
                                }
                            }

                            // Money
                            bool hasMoney = d_Money > 0;
                            // Same money row handling as the single-line layout, using the prefix
                            // of the chosen layout.
                            current.SetChildVisible(keyPrefix + "Money", hasMoney);

                            if (hasMoney)
                            {
                                current.SetLabel(keyPrefix + "Added Money Label", "+" + NumberFormatter.FormatSoftCurrency(d_Money));

                                BankMoneyLabel moneyLabel = current.GetChild<BankMoneyLabel>(keyPrefix + "Total Money Label");
                                if (moneyLabel)
                                {
                                    int money = inventoryModel.Money;
                                    moneyLabel.SetValue(money - d_Money);
                                    moneyLabel.targetValue = money;
                                }
                            }
                        }
                    }
                    else if (d_PrefabPath == RivalLootPopup)
                    {
                        // The rival loot popup takes its title from the passports model's rival
                        // name and sets the money labels without checking for a positive amount.
                        current.SetLabel("Title", GameStateManager.passportsModel.GetRivalName());
                        current.SetLabel("Description", d_MessageBoxText);
                        current.SetLabel("Added Money Label", "+" + NumberFormatter.FormatSoftCurrency(d_Money));

                        BankMoneyLabel moneyLabel = current.GetChild<BankMoneyLabel>("Total Money Label");
                        if (moneyLabel)
                        {
                            int money = inventoryModel.Money;
                            moneyLabel.SetValue(money - d_Money);
                            moneyLabel.targetValue = money;
                        }

                    }
                    else
                    {
                        // Generic layout with plain title and description labels, a Money child
                        // toggled by amount, and the icon set to DefaultIcon before any specific
                        // icon.
                        current.SetLabel("Title Label", d_DisplayText);
                        current.SetLabel("Description Label", d_MessageBoxText);

                        bool hasMoney = d_Money > 0;

                        if (hasMoney)
                        {
                            current.SetLabel("Added Money Label", "+" + NumberFormatter.FormatSoftCurrency(d_Money));
                            // Slide Current Amount Up
                            BankMoneyLabel moneyLabel = current.GetChild<BankMoneyLabel>("Total Money Label");
                            if (moneyLabel)
                            {
                                int money = inventoryModel.Money;
                                moneyLabel.SetValue(money - d_Money);
                                moneyLabel.targetValue = money;
                            }
                        }

                        current.SetChildVisible("Money", hasMoney);
                        // Setting the default first leaves a sprite in place when d_IconName is
                        // empty.
                        current.SetSprite(DefaultIcon);

                        if (!string.IsNullOrEmpty(d_IconName))
                        {
                            current.SetSprite(d_IconName);
                        }
                    }

                    // Duration can haz changed in adv hud
                    if (current is TimedElement)
                    {
                        // Only timed elements receive d_duration, which may include the
                        // set-complete extension added above.
                        TimedElement timed = (current as TimedElement);
                        timed.duration = d_duration;
                    }

                    // Stored so Update waits for this popup to stop showing before the queue moves
                    // on.
                    mCurrentDisplayed = current;
                }

                // Plays whether or not a popup was created, and only while a HudController
                // instance exists.
                if (d_Sound != null && HudController.Instance != null)
                {
                    SingletonMonoBehaviour<DMUIManager>.instance.Play(d_Sound);
                }

                // Marked shown rather than popped; the next DisplayNextEventObject call pops it
                // once the popup is gone.
                data.Shown = true;
                mPauseTime = 0;
            }
        }
    }

    /// <summary>
    /// Waits delay seconds, plays increaseDigitSound if set, then writes the new count text; the
    /// Unity null check skips the label if the popup object was destroyed during the wait.
    /// </summary>
    IEnumerator CR_IncreaseSetCount(DMUIElement banner, string label, string text, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (increaseDigitSound != null)
        {
            SingletonMonoBehaviour<DMUIManager>.instance.Play(increaseDigitSound);
        }

        if (banner != null)
        {
            banner.SetLabel(label, text);
        }
    }

    /// <summary>
    /// After delay seconds, pops the queue head and reads the new head. It then switches the banner
    /// to the complete layout using that record's text, icon and sound, runs the flash tweener and
    /// the sliding flash, and marks the record shown. The texts come from whichever record is at
    /// the head after the pop.
    /// </summary>
    IEnumerator CR_CompletedSet(DMUIElement banner, float delay)
    {
        yield return new WaitForSeconds(delay);

        PopEventData();

        EventData data = GetEventData();

        // With no banner or no next record, it logs a warning and stops without marking anything.
        if (banner == null || data == null)
        {
            Debug.LogWarning("CR_CompletedSet: null banner/event skipping banner display");
            yield break;
        }

        banner.SetChildVisible("Layout 1 Line", false);
        banner.SetChildVisible("Layout 2 Lines", false);
        banner.SetChildVisible("Layout 3 Lines", false);
        banner.SetChildVisible("Layout 2 Lines Complete", true);

        banner.SetLabel("L2C Title", data.DisplayText);
        banner.SetLabel("L2C Description", data.MessageBoxText);

        if (DMString.IsSpecified(data.IconName))
        {
            banner.SetSprite("L2C Icon", data.IconName);
        }

        // Plays the flash child's UITweener, if it has one, from its start.
        GameObject flash = banner.GetChild("L2C Flash");
        if (flash != null && flash.GetComponent<UITweener>() != null)
        {
            flash.GetComponent<UITweener>().Play(true, true);
        }

        UITexture slidingFlash = banner.GetWidget("L2C SlideFlash") as UITexture;
        // Sweeps the slide flash from offset 1.8 to -1.8 in two 0.3 s passes, after a 0.75 s wait.
        StartCoroutine(CR_SlidingFlash(slidingFlash, 1.8f, -1.8f, 0.6f, 0.75f));

        // Refreshes the panel after the layout children changed visibility.
        banner.GetComponent<UIPanel>().Refresh();

        if (data.Sound != null && HudController.Instance != null)
        {
            SingletonMonoBehaviour<DMUIManager>.instance.Play(data.Sound);
        }

        // The new head is marked shown, so once the popup closes, the next call pops it instead of
        // showing it again.
        data.Shown = true;
    }

    /// <summary>
    /// Scrolls a texture horizontally by animating the material's main texture offset, then hides
    /// the object. The texture is scaled to 1.8 wide and the offset set to from. After delay, the
    /// offset is lerped from from to to twice, each pass taking duration / 2 seconds.
    /// </summary>
    IEnumerator CR_SlidingFlash(UITexture uiTex, float from, float to, float duration, float delay)
    {
        if (uiTex == null || uiTex.material == null)
        {
            Debug.LogWarning("CR_SlidingFlash: null UITexture/material skipping flash display");
            yield break;
        }

        uiTex.gameObject.SetActive(true);

        uiTex.material.SetTextureScale("_MainTex", new Vector2(1.8f, 1));

        Vector2 offset = uiTex.material.GetTextureOffset("_MainTex");
        offset.x = from;
        uiTex.material.SetTextureOffset("_MainTex", offset);

        yield return new WaitForSeconds(delay);

        // Two identical sweeps. With duration 0.6, each pass runs 0.3 s from 1.8 to -1.8 and
        // restarts at 1.8 for the second.
        for (int i = 0; i < 2; i++)
        {
            float start = Time.time;
            float current = start;
            float end = start + duration / 2;

            while (current < end)
            {
                // current is updated after the offset is set, so the first frame of a pass uses t
                // = 0 and the last frame stays short of to.
                offset.x = Mathf.Lerp(from, to, (current - start) / (end - start));
                uiTex.material.SetTextureOffset("_MainTex", offset);

                current = Time.time;
                // WaitForEndOfFrame resumes once per rendered frame.
                yield return new WaitForEndOfFrame();
            }
        }

        // Snaps exactly to the end offset, since the loop stops before t reaches 1.
        offset.x = to;
        uiTex.material.SetTextureOffset("_MainTex", offset);

        uiTex.gameObject.SetActive(false);
    }

    /// <summary>
    /// Chooses the popup. Money pickups whose name contains PASSPORT_PICKUP_01 use the rival loot
    /// popup, collectable file events use the collectable complete popup, and all others use the
    /// pickup popup. The first test wins, so a passport money pickup never takes the other paths.
    /// </summary>
    private void GetPrefabPath(EventData data, GameObject owner, object obj, EventTypes type)
    {
        if (obj != null && obj is MoneyPickup && (obj as MoneyPickup).name.Contains("PASSPORT_PICKUP_01"))
        {
            data.PrefabPath = RivalLootPopup;
        }
        else if (type == EventTypes.CollectableFile)
        {
            data.PrefabPath = CollectableCompletePopupPath;
        }
        else
        {
            data.PrefabPath = PickupPopupPath;
        }
    }

    /// <summary>
    /// Starts from DefaultIcon and picks an icon by event type and object kind. A definition with a
    /// SpriteName then overrides that choice. Ammo, health and threat reducer pickups clear itemDef
    /// so their fixed icons stand.
    /// </summary>
    private void GetIcon(EventData data, GameObject owner, object obj, EventTypes type)
    {
        string icon = DefaultIcon;
        InventoryItemDef itemDef = null;

        switch (type)
        {
            case EventTypes.Pickup:
                {
                    if (obj is InventoryItem)
                    {
                        InventoryItem item = obj as InventoryItem;
                        icon = item.IconName;

                        itemDef = item.Definition;
                        if (item is AmmoPickup)
                        {
                            icon = AmmoIcon;
                            itemDef = null;
                        }
                        else if (item is HealthPickup)
                        {
                            icon = HealthIcon;
                            itemDef = null;
                        }
                        else if (item is ThreatReducerPickup)
                        {
                            icon = ThreatIcon;
                            itemDef = null;
                        }
                    }
                }
                break;

            case EventTypes.Use:
                {
                    if (obj is Door || obj is Elevator)
                    {
                        icon = LockedDoorIcon;
                    }
                    else if (obj is InventoryItem)
                    {
                        InventoryItem result = obj as InventoryItem;
                        icon = result.IconName;
                        itemDef = result.Definition;
                    }
                }
                break;

            case EventTypes.Goal:
                {
                    if (obj is LevelGoal)
                    {
                        icon = LevelGoalIcon;
                    }
                }
                break;

            case EventTypes.CollectableFile:
                {
                    if (obj is CollectableFilePickup)
                    {
                        CollectableFilePickup item = obj as CollectableFilePickup;

                        if (item.Definition is CollectableFileDef)
                        {
                            CollectableFileDef def = item.Definition as CollectableFileDef;
                            // Blueprints get BlueprintIcon; every other file type gets
                            // DossierIcon.
                            icon = (def.FileType == CollectableFileTypes.Blueprint) ? BlueprintIcon : DossierIcon;
                        }

                        itemDef = item.Definition;
                    }
                }
                break;

            case EventTypes.Destruct:
                {
                    if (obj is Interactable)
                    {
                        icon = ChargeIcon;
                    }
                }
                break;

            case EventTypes.Passport:
                {

                    if (obj is PassportScore)
                    {
                        icon = PassportIcon;
                    }
                }
                break;
        }

        if (itemDef != null && DMString.IsSpecified(itemDef.SpriteName))
        {
            icon = itemDef.SpriteName;
        }

        data.IconName = icon;
    }

    /// <summary>
    /// Builds the title, message and money amount. Inventory items use GetInventoryItemText for the
    /// title and GetInventoryItemMessage for the message, except a collectable file queued as a
    /// Pickup, whose two are swapped. Goals get text only once complete, so an incomplete goal
    /// yields empty strings.
    /// </summary>
    private void GetText(EventData data, GameObject owner, object obj, EventTypes type)
    {
        string displayText = string.Empty;
        string messageText = string.Empty;
        int money = 0;

        switch (type)
        {
            case EventTypes.Pickup:
                {
                    if (obj is MoneyPickup)
                    {
                        MoneyPickup pickup = obj as MoneyPickup;
                        displayText = GetInventoryItemText((InventoryItem)obj);
                        messageText = GetInventoryItemMessage((InventoryItem)obj);

                        // Only money pickups carry an amount; CollectableCount becomes the money
                        // shown as added.
                        money = pickup.CollectableCount;
                    }
                    else if (obj is CollectableFilePickup)
                    {
                        displayText = GetInventoryItemMessage((InventoryItem)obj);
                        messageText = GetInventoryItemText((InventoryItem)obj);

                    }
                    else if (obj is InventoryItem)
                    {
                        displayText = GetInventoryItemText((InventoryItem)obj);
                        messageText = GetInventoryItemMessage((InventoryItem)obj);
                    }
                }
                break;

            case EventTypes.Use:
                {
                    if (obj is InventoryItem)
                    {
                        displayText = GetInventoryItemText((InventoryItem)obj);
                        messageText = GetInventoryItemMessage((InventoryItem)obj);
                    }
                }
                break;

            case EventTypes.Goal:
                {
                    if (obj is LevelGoal)
                    {
                        LevelGoal goal = obj as LevelGoal;

                        if (goal.IsComplete && goal.IsSuccessful)
                        {
                            displayText = StringTable.GetEntry(goal.StringIdProgressSuccess);
                        }
                        else if (goal.IsComplete && !goal.IsSuccessful)
                        {
                            displayText = StringTable.GetEntry(goal.StringIdProgressFail);
                        }
                    }
                }
                break;

            case EventTypes.CollectableFile:
                {
                    if (obj is CollectableFilePickup)
                    {
                        CollectableFilePickup pickup = obj as CollectableFilePickup;

                        CollectableFileModel fileModel = GameStateManager.collectableFileModel;
                        // Without a file model, plain item text is used. Otherwise, a complete set
                        // shows its set pickup message, and an incomplete set shows the set name
                        // with found/total, such as Name: 2/5.
                        if (fileModel != null)
                        {
                            // set complete
                            if (fileModel.IsSetComplete(pickup))
                            {
                                // display message
                                displayText = StringTable.GetEntry(fileModel.GetSetPickupMessage(pickup));
                                messageText = GetInventoryItemText(pickup);
                            }
                            // still incomplete
                            else
                            {
                                // display count of all files in this set
                                displayText = string.Format("{0}: {1}/{2}",
                                                            StringTable.GetEntry(fileModel.GetSetName(pickup)),
                                                            fileModel.GetSetFound(pickup),
                                                            fileModel.GetSetTotal(pickup));
                                messageText = GetInventoryItemMessage((InventoryItem)obj);
                            }
                        }
                        else // fail over
                        {
                            displayText = GetInventoryItemText(pickup);
                            messageText = GetInventoryItemMessage((InventoryItem)obj);
                        }
                    }
                }
                break;

            case EventTypes.Passport:
                {
                    if (obj is PassportScore)
                    {
                        PassportScore passport = obj as PassportScore;

                        displayText = DMUIElement.GetUpperString("PASSPORT_RETRIEVED");
                        messageText = passport.DisplayName + ": " + NumberFormatter.FormatNumber(passport.Score);
                    }
                }
                break;
        }

        // Only the title is uppercased here; the message keeps its case.
        data.DisplayText = DMUIElement.ToUpperString(displayText);
        data.MessageBoxText = messageText;
        data.Money = money;

        // Hacky method to get Item count in AmmoPickup
        if (obj != null && obj is AmmoPickup)
        {
            // Appended after uppercasing, so a title X with AmmoAmount 30 becomes X x30 with a
            // lowercase x.
            int count = (obj as AmmoPickup).AmmoAmount;
            data.DisplayText += " x" + count;
        }
    }

    /// <summary>
    /// Sets the seconds on screen: 1.6 for Blueprint, Dossier and Formula files, 2.3 for launch
    /// plans, 1.6 for passports, 1 for goals and 3.6 for all other types. The rival loot popup
    /// overrides any of these with 5, which needs GetPrefabPath to have run first.
    /// </summary>
    private void GetDuration(EventData data, GameObject owner, object obj, EventTypes type)
    {
        switch (type)
        {
            case EventTypes.CollectableFile:
                InventoryItem item = obj as InventoryItem;
                CollectableFileDef file = item.Definition as CollectableFileDef;

                switch (file.FileType)
                {
                    case CollectableFileTypes.Blueprint: data.Duration = 1.6f; break;
                    case CollectableFileTypes.Dossier: data.Duration = 1.6f; break;
                    case CollectableFileTypes.Formula: data.Duration = 1.6f; break;
                    case CollectableFileTypes.LaunchPlan: data.Duration = 2.3f; break;
                }
                break;

            case EventTypes.Passport: data.Duration = 1.6f; break;
            case EventTypes.Goal: data.Duration = 1; break;

            default: data.Duration = 3.6f; break;
        }

        if (data.PrefabPath == RivalLootPopup)
        {
            data.Duration = 5;
        }
    }

    /// <summary>
    /// Picks an AudioSet from HudController's sets by event type and pickup kind. For pickups, a
    /// null chosen set falls back to the item's own PickupSound and PickupVolume; in all other
    /// cases the volume stays 1. Use and Goal events get no sound.
    /// </summary>
    private void GetSound(EventData data, GameObject owner, object obj, EventTypes type)
    {
        AudioSet soundSet = null;
        float soundVolume = 1;

        switch (type)
        {
            case EventTypes.CollectableFile:
                InventoryItem item = obj as InventoryItem;
                CollectableFileDef file = item.Definition as CollectableFileDef;

                switch (file.FileType)
                {
                    case CollectableFileTypes.Blueprint: soundSet = HudController.Instance.AudioSets.BlueprintCompletedSound; break;
                    case CollectableFileTypes.Dossier: soundSet = HudController.Instance.AudioSets.DossierCompletedSound; break;
                    case CollectableFileTypes.Formula: soundSet = HudController.Instance.AudioSets.FormulaCompletedSound; break;
                    case CollectableFileTypes.LaunchPlan: soundSet = HudController.Instance.AudioSets.LaunchPlanCompleted; break;
                }
                break;

            case EventTypes.Destruct: soundSet = HudController.Instance.AudioSets.SabotageSound; break;
            case EventTypes.Passport: soundSet = HudController.Instance.AudioSets.PassportCollected; break;

            case EventTypes.Pickup:
                {
                    InventoryItem result = obj as InventoryItem;

                    if (result != null)
                    {
                        if (result is HealthPickup)
                        {
                            soundSet = HudController.Instance.AudioSets.HealthCollectedSound;
                        }
                        else if (result is AmmoPickup)
                        {
                            soundSet = HudController.Instance.AudioSets.AmmoCollectedSound;
                        }
                        else if (result is MoneyPickup)
                        {
                            // Passport money pickups use the passport sound, in line with the
                            // rival loot routing in GetPrefabPath.
                            if (result.name != null && result.name.Contains("PASSPORT_PICKUP_01"))
                            {
                                soundSet = HudController.Instance.AudioSets.PassportCollected;
                            }
                            else
                            {
                                soundSet = HudController.Instance.AudioSets.MoneyCollectedSound;
                            }
                        }
                        else if (result is CollectableFilePickup)
                        {
                            CollectableFileDef fileDef = result.Definition as CollectableFileDef;

                            switch (fileDef.FileType)
                            {
                                case CollectableFileTypes.Blueprint: soundSet = HudController.Instance.AudioSets.BlueprintCollectedSound; break;
                                case CollectableFileTypes.Dossier: soundSet = HudController.Instance.AudioSets.DossierCollectedSound; break;
                                case CollectableFileTypes.Formula: soundSet = HudController.Instance.AudioSets.FormulaCollectedSound; break;
                                case CollectableFileTypes.LaunchPlan: soundSet = HudController.Instance.AudioSets.LaunchPlanCollected; break;
                            }
                        }
                        else if (result is PassportPickup)
                        {
                            soundSet = HudController.Instance.AudioSets.PassportCollected;
                        }
                        else
                        {
                            soundSet = HudController.Instance.AudioSets.ItemCollectedSound;
                        }

                        if (soundSet == null)
                        {
                            soundSet = result.PickupSound;
                            soundVolume = result.PickupVolume;
                        }
                    }
                }
                break;
        }

        data.Sound = soundSet;
        data.SoundVolume = soundVolume;
    }

    /// <summary>
    /// Title for an item: the definition's Name entry if set, otherwise the item's display name
    /// entry, otherwise empty.
    /// </summary>
    private string GetInventoryItemText(InventoryItem item)
    {
        string text = string.Empty;

        if (item.Definition != null && DMString.IsSpecified(item.Definition.Name))
        {
            text = StringTable.GetEntry(item.Definition.Name);
        }
        else if (DMString.IsSpecified(item.StringIdDisplayName))
        {
            text = StringTable.GetEntry(item.StringIdDisplayName);
        }

        return text;
    }

    /// <summary>
    /// Message from the definition's PickupMessage entry; empty when there is no definition or no
    /// message.
    /// </summary>
    private string GetInventoryItemMessage(InventoryItem item)
    {
        string text = string.Empty;

        if (item.Definition != null && DMString.IsSpecified(item.Definition.PickupMessage))
       {
            text = StringTable.GetEntry(item.Definition.PickupMessage);
        }

        return text;
    }

    #endregion

    #region Data
    /// <summary>
    /// Pooled record for one queued event; the Get helpers fill its fields and the display code
    /// reads them.
    /// </summary>
    private class EventData
    {
        /// <summary>
        /// Set once the event has been displayed; the next display pass pops the record.
        /// </summary>
        public bool Shown;
        public EventTypes Type;
        public string PrefabPath;
        public string IconName;
        public string DisplayText;
        public string MessageBoxText;
        public int Money;
        public float Duration;
        public AudioSet Sound;
        public float SoundVolume;

        public InventoryItem item;

        /// <summary>
        /// Clears the shown flag, strings, sound and item reference; OnDestroy calls it on every
        /// record before the lists are emptied.
        /// </summary>
        public void Reset()
        {
            Shown = false;
            PrefabPath = null;
            IconName = null;
            DisplayText = null;
            MessageBoxText = null;
            Sound = null;
            item = null;
        }
    }

    #endregion

    /// <summary>
    /// Event kinds; each Add method maps to one, and the Get helpers switch on it to choose icon,
    /// text, duration and sound.
    /// </summary>
    private enum EventTypes
    {
        Pickup,
        Use,
        Goal,
        CollectableFile,
        Destruct,
        Passport,
    }
}
