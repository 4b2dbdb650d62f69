/*
 * Runs a debug screen where a custom level id is built by picking assembly variant ids one at a
 * time with menu buttons or swipes. The constructor flattens every variant that has a specified id
 * into a sorted list and two lookups keyed by id. Update is then called every frame: it reads
 * input through HandleInput and redraws the label until entry completes. CycleIndex and WrapIndex
 * move the pending index through the sorted list, skipping ids already chosen. Callers poll
 * IsComplete and then read CustomLevelId, which is empty after a cancel.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DebugLevelIdEntry
{
    public DebugLevelIdEntry(BakedAssemblyDefTable assemblyDefs, UILabel outputLabel)
    {
        this.mAssemblyDefs = assemblyDefs;
        this.mOutputLabel = outputLabel;
        this.mLevelId = new List<string>();

        // Get a flat list of all of the variants in all of the assemblyDefs.
        this.mAllAssemblyIds = new List<string>();
        // Both lookups are keyed by variant id. If two variants share an id, the list holds it
        // twice while each dictionary keeps the last variant seen.
        this.mAllAssemblyDefs = new Dictionary<string, BakedAssemblyDef>();
        this.mAllAssemblyVariantDefs = new Dictionary<string, BakedAssemblyDef.DesignVariant>();

        if (this.mAssemblyDefs != null && this.mAssemblyDefs.Definitions != null)
        {
            foreach (BakedAssemblyDef assembly in this.mAssemblyDefs.Definitions)
            {
                if (assembly == null)
                {
                    continue;
                }

                foreach (BakedAssemblyDef.DesignVariant variant in assembly.Variants)
                {
                    if (variant == null)
                    {
                        continue;
                    }
                    // Variants without a specified id are left out of all three collections, so
                    // they can never be picked.
                    if (DMString.IsSpecified(variant.AssemblyId))
                    {
                        this.mAllAssemblyIds.Add(variant.AssemblyId);
                        this.mAllAssemblyDefs[variant.AssemblyId] = assembly;
                        this.mAllAssemblyVariantDefs[variant.AssemblyId] = variant;
                    }
                }
            }
        }

        // Sorting sets the order that up and down walk through. The pending index starts at 0, the
        // first id in this order.
        this.mAllAssemblyIds.Sort();
    }

    ~DebugLevelIdEntry()
    {
        this.mAssemblyDefs = null;
        this.mOutputLabel = null;
        this.mAllAssemblyDefs.Clear();
        this.mAllAssemblyVariantDefs.Clear();
    }

    public bool IsComplete
    {
        get
        {
            return this.mIsEntryComplete;
        }
    }

    public string CustomLevelId
    {
        get
        {
            // Joins the chosen ids with no separator, so ["A1", "B2"] gives "A1B2", although the
            // screen shows "A1.B2.".
            return string.Join(string.Empty, this.mLevelId.ToArray());
        }
    }

    public void Update()
    {
        StringBuilder stringBuilder = new StringBuilder("Debug Level ID Entry:\n");
        stringBuilder.Append("[up/down/left/right] to enter level id. [Start] to load. [Select] to cancel.\n\n");

        // Once entry is complete the method returns before writing the label, so the label keeps
        // the last text drawn, including the load or cancel message.
        if (this.mIsEntryComplete)
        {
            // We don't need to display anything anymore, just start the load process.
            return;
        }
        else if (this.mAssemblyDefs == null || this.mAssemblyDefs.Definitions == null || this.mAssemblyDefs.Definitions.Length <= 0)
        {
            stringBuilder.Append("Level has no Assembly Definitions");
        }
        else
        {
            // Input is handled before the text is built, so an input that completes entry is
            // reported in the same frame.
            this.HandleInput();

            stringBuilder.Append("LevelID: ");

            foreach (string assemblyId in mLevelId)
            {
                stringBuilder.AppendFormat("{0}.", assemblyId);
            }

            if (this.mIsEntryComplete)
            {
                if (mLevelId.Count > 0)
                {
                    stringBuilder.Append("\nLevelID Entered. Starting Load.");
                }
                else
                {
                    stringBuilder.Append("\nCustom Level ID mode Cancelled. Starting normal level generation.");
                }
            }
            else
            {
                string pendingId = this.mAllAssemblyIds[this.mPendingIdIndex];
                float dotFlashFrequency = 5f;
                // The dot toggles every fifth of a second. At 1.3 s the floor is 6, which is even,
                // so the dot shows; at 1.5 s it is 7, which is odd, so the dot is hidden.
                float t = Mathf.Floor(Time.realtimeSinceStartup * dotFlashFrequency);
                string suffix = (int)t % 2 == 0 ? "." : string.Empty;
                stringBuilder.AppendFormat("{0}{1}", pendingId, suffix);
                stringBuilder.AppendFormat("\n\n({0} {1})", this.mAllAssemblyDefs[pendingId], this.mAllAssemblyVariantDefs[pendingId].Name);
            }
        }

        if (this.mOutputLabel != null && this.mOutputLabel.gameObject.activeInHierarchy)
        {
            mOutputLabel.text = stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Tests one action per call in a fixed priority: down, up, add, remove, finish, cancel. Only
    /// the first matching input is applied.
    /// </summary>
    private void HandleInput()
    {
        // Make sure the InputMap instance exists and enabled.
        InputMap.Instance.Enabled = true;

        TouchInput touchInput = TouchInput.Instance;
        touchInput.ProcessTouches();

        if (InputMap.IsButtonPressed(InputVirtualButtons.MenuDown) || touchInput.IsSwipeDown())
        {
            this.CycleIndex(1);
        }
        else if (InputMap.IsButtonPressed(InputVirtualButtons.MenuUp) || touchInput.IsSwipeUp())
        {
            this.CycleIndex(-1);
        }
        else if (InputMap.IsButtonPressed(InputVirtualButtons.MenuRight) || InputMap.IsButtonPressed(InputVirtualButtons.Enter) || touchInput.IsSwipeRight())
        {
            mLevelId.Add(mAllAssemblyIds[mPendingIdIndex]);
            this.CycleIndex(1);
        }
        else if (InputMap.IsButtonPressed(InputVirtualButtons.MenuLeft) || touchInput.IsSwipeLeft())
        {
            int removeIndex = mLevelId.Count - 1;
            if (removeIndex >= 0)
            {
                // Removing the last chosen id makes it the pending id again, so pressing right
                // re-adds that same id.
                mPendingIdIndex = mAllAssemblyIds.IndexOf(mLevelId[removeIndex]);
                mLevelId.RemoveAt(removeIndex);
            }
        }
        else if (InputMap.IsButtonPressed(InputVirtualButtons.Pause) || touchInput.IsDoubleTap())
        {
            mLevelId.Add(mAllAssemblyIds[mPendingIdIndex]);
            // Finishing adds the pending id as the last part, so a finished id always has at least
            // one part.
            mIsEntryComplete = true;
        }
        else if (InputMap.IsButtonPressed(InputVirtualButtons.DebugMenu))
        {
            // Cancel empties the chosen ids, which Update reports as a return to normal level
            // generation.
            mLevelId.Clear();
            mIsEntryComplete = true;
        }
    }

    /// <summary>
    /// Steps once and keeps stepping past ids already chosen; if every id is chosen, it stops back
    /// at the start after a full loop. Example: ids [A, B, C], pending A, chosen [B]. Down steps to
    /// B, which is taken, then to C, and stops.
    /// </summary>
    private void CycleIndex(int direction)
    {
        // Clamp direction.
        if (direction > 1)
        {
            direction = 1;
        }
        else if (direction < -1)
        {
            direction = -1;
        }

        int startIndex = this.mPendingIdIndex;
        do
        {
            this.mPendingIdIndex += direction;
            this.WrapIndex();
        } while (this.mPendingIdIndex != startIndex && this.mLevelId.Contains(this.mAllAssemblyIds[this.mPendingIdIndex]));
    }

    /// <summary>
    /// Handles only an overshoot by one, which is all a clamped step can produce. With three ids, 3
    /// wraps to 0 and -1 wraps to 2.
    /// </summary>
    private void WrapIndex()
    {
        if (this.mPendingIdIndex >= this.mAllAssemblyIds.Count)
        {
            this.mPendingIdIndex = 0;
        }
        else if (this.mPendingIdIndex < 0)
        {
            this.mPendingIdIndex = this.mAllAssemblyIds.Count - 1;
        }
    }

    // The set of baked assembly definitions referenced by this level.
    private BakedAssemblyDefTable mAssemblyDefs;

    // Visual aid label, can be null.
    private UILabel mOutputLabel;

    // 'Pending' denotes "About to be added to the list of assemblies in this level id";
    private int mPendingIdIndex;

    // Flag indicating that entry is complete, and the level load process should proceed.
    private bool mIsEntryComplete = false;

    // To help with "selection" wrapping. We need a flat list of all of the variants 
    // in all of the assemblies for this level.
    private List<string> mAllAssemblyIds;
    private Dictionary<string, BakedAssemblyDef> mAllAssemblyDefs;
    private Dictionary<string, BakedAssemblyDef.DesignVariant> mAllAssemblyVariantDefs;

    /// <summary>
    /// Chosen variant ids in entry order. New ids are appended, and the left action removes the
    /// most recent one.
    /// </summary>
    private List<string> mLevelId;
}
