/*
 * Picks and plays character voice-over lines in response to gameplay events. Awake loads the
 * settings definition and groups every VOLineDef by its event into VOLines. For a given character,
 * TryPlayVOLine picks the satisfied line with the most tags and queues it as a DeferredVOLine,
 * ordered by priority. Each Update first drops playing lines that have finished or been stopped on
 * death. It then walks the deferred queue from the highest priority down, starting lines that pass
 * the global cooldown, repeat-time and character-priority checks and discarding expired ones. The
 * live instance is held statically, so the static entry points do nothing before Awake or after
 * OnDestroy.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class VOManager : MonoBehaviour
{
    /// <summary>
    /// Cap on queued lines; AddDeferredLine silently drops new lines once 16 are waiting.
    /// </summary>
    public const int            MaxDeferredLines = 16;
    /// <summary>
    /// Seconds that must pass between any two line starts across all characters, measured against
    /// mLastVOLineStartTime, which PlayAudioSet stamps.
    /// </summary>
    public const float          MinTimeBetweenLineStarts = 0.2f;


    public enum VOEvents
    {
        None,
        EnterAlert,
        ContinueAlert,
        ContinueAttack,
        EnterAttack,
        SenseEvent,
        Damaged,
        DamageTarget,
        ThrowGrenade,
        RadioBase,
    }

    public enum VOLineTags
    {
        // stealth tags
        Group,

        Aware,
        Unaware,
        
        SenseSound,
        SenseSight,
        SenseNear,
        SenseFar,
        SenseMinor,
        SenseMajor,
        SenseGunShot,
        SenseCorpse,
        SenseCharacterKill,

        Dead,
        DamageExplosive,
        DamageSleep,

        TargetHideInCover,
        TargetHideInCoverLongTime,
        TargetNearDeath,
        Alive,

        Surrendered,
        NotSurrendered,
        Surrendering,
        NotSurrendering,
    }

    public enum VOVoices
    {
        None,
        SOV01,
        SOV02,
        US01,
        US02,
        US03,
        US04,
    }
    
    /// <summary>
    /// Runtime wrapper around a VOLineDef that adds the tag list used for selection and the time
    /// the line last started. InitVOLines builds one VOLine per definition and every character
    /// shares it, so LastPlayedTime throttles the line across all characters.
    /// </summary>
    public class VOLine
    {
        public VOLineDef                Def;
        
        /// <summary>
        /// Starts at float.MinValue, so Time.time minus it is huge and the first play always passes
        /// the MinRepeatTime check.
        /// </summary>
        public float                    LastPlayedTime = float.MinValue;            // not persisted
        public List<VOLineTags>         Tags = new List<VOLineTags>();

        public VOLine(VOLineDef def)
        {
            Def = def;
            InitTags();
        }

        private void InitTags()
        {
            // Tags are read once here, and an empty list makes the line match any character.
            Def.TryGetTagArray(Tags);
        }
        
        // Group
        private bool SatisfiesTag_Group(AIController ai)
        {
            return ai != null && ai.IsAloneInGroup() == false;
        }

        // Aware / Unaware
        private bool SatisfiesTag_Aware(Senses senses)
        {
            // Aware means the current sense target carries the Player tag; a null senses, no
            // target or any other target all count as Unaware.
            return senses != null && senses.Target != null && senses.Target.tag == "Player";
        }

        // Aware / Unaware
        private bool SatisfiesTag_Unaware(Senses senses)
        {
            return !SatisfiesTag_Aware(senses);
        }

        // SenseSound / SenseSight
        private bool SatisfiesTag_SenseSight(Senses senses)
        {
            return senses != null && senses.LastSenseEvent != null && senses.LastSenseEvent.Type == Senses.SenseEventType.Sight;
        }

        // SenseSound / SenseSight
        private bool SatisfiesTag_SenseSound(Senses senses)
        {
            return senses != null && senses.LastSenseEvent != null && senses.LastSenseEvent.Type == Senses.SenseEventType.Sound;
        }

        // SenseNear / SenseFar
        private bool SatisfiesTag_SenseNear(Senses senses)
        {
            // Compares squared distances; with SenseNearMaxDistance 10, an event 8 units away
            // gives 64 <= 100 and counts as near. With no sense event, SenseNear and SenseFar are
            // both false.
            if (senses != null && senses.LastSenseEvent != null)
            {
                float distSqr = (senses.transform.position - senses.LastSenseEvent.Position).sqrMagnitude;
                return distSqr <= Settings.SenseNearMaxDistance * Settings.SenseNearMaxDistance;
            }
            return false;
        }

        // SenseNear / SenseFar
        private bool SatisfiesTag_SenseFar(Senses senses)
        {
            if (senses != null && senses.LastSenseEvent != null)
            {
                float distSqr = (senses.transform.position - senses.LastSenseEvent.Position).sqrMagnitude;
                return distSqr > Settings.SenseNearMaxDistance * Settings.SenseNearMaxDistance;
            }
            return false;
        }

        // SenseMinor / SenseMajor
        private bool SatisfiesTag_SenseMinor(Senses senses)
        {
            // With no sense event, SenseMinor and SenseMajor are both false, unlike Aware and
            // Unaware, which are exact opposites.
            if (senses != null && senses.LastSenseEvent != null)
            {
                return !senses.LastSenseEvent.IsMajor;
            }
            return false;
        }

        // SenseMinor / SenseMajor
        private bool SatisfiesTag_SenseMajor(Senses senses)
        {
            if (senses != null && senses.LastSenseEvent != null)
            {
                return senses.LastSenseEvent.IsMajor;
            }
            return false;
        }

        // SenseGunShot
        private bool SatisfiesTag_SenseGunShot(Senses senses)
        {
            if (senses != null && senses.LastSenseEvent != null)
            {
                return senses.LastSenseEvent.IsGunShot;
            }
            return false;
        }

        // SenseCorpse
        private bool SatisfiesTag_SenseCorpse(Senses senses)
        {
            if (senses != null && senses.LastSenseEvent != null)
            {
                return senses.LastSenseEvent.IsCorpse;
            }
            return false;
        }

        // SenseCharacterKill
        private bool SatisfiesTag_SenseCharacterKill(Senses senses)
        {
            // True only when the sensed event's source has a Character whose Health is at or below
            // zero.
            if (senses != null && senses.LastSenseEvent != null && senses.LastSenseEvent.Source != null)
            {
                Character character = senses.LastSenseEvent.Source.GetComponent<Character>();
                if (character != null)
                {
                    Health health = character.GetComponent<Health>();
                    if (health != null && health.CurrentHealth <= 0f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // DamageExplosive
        private bool SatisfiesTag_DamageExplosive(Health health)
        {
            return health != null && health.LastDamageEvent != null && health.LastDamageEvent.Damage.DamType == DamageInfo.DamageTypes.Explosion;
        }

        // DamageSleep
        private bool SatisfiesTag_DamageSleep(Health health)
        {
            return health != null && health.LastDamageEvent != null && health.LastDamageEvent.Damage.DamType == DamageInfo.DamageTypes.Tranquilizer;
        }

        // Dead
        private bool SatisfiesTag_Dead(Health health)
        {
            // Null health counts as not dead, so Alive is true for characters without a Health
            // component.
            return health != null && health.CurrentHealth <= 0f;
        }

        // Alive
        private bool SatisfiesTag_Alive(Health health)
        {
            return !SatisfiesTag_Dead(health);
        }

        // TargetHideInCover/TargetHideInCoverLongTime
        private bool SatisfiesTag_TargetHideInCover(Senses senses)
        {
            // GetTargetHideInCoverTime returns -1 when the target isn't inside cover, so with a
            // non-negative threshold this fails for targets that aren't hiding.
            float hideInCoverTime = GetTargetHideInCoverTime(senses);
            return hideInCoverTime > Settings.HideInCoverMinTime;
        }

        // TargetHideInCover/TargetHideInCoverLongTime
        private bool SatisfiesTag_TargetHideInCoverLongTime(Senses senses)
        {
            float hideInCoverTime = GetTargetHideInCoverTime(senses);
            return hideInCoverTime > Settings.HideInCoverLongTimeMinTime;
        }

        // -1 if not hiding
        private float GetTargetHideInCoverTime(Senses senses)
        {
            if (senses != null && senses.Target != null)
            {
                Character targetCharacter = senses.Target.GetComponent<Character>();
                if (targetCharacter != null)
                {
                    CSVestibule vestibule = targetCharacter.State<CSVestibule>();
                    // Only the Inside phase of an active vestibule state counts as hiding.
                    if (vestibule != null && vestibule.IsActive() && vestibule.CurrentPhase == CSVestibuleBase.Phase.Inside)
                    {
                        return vestibule.TimeHiding;
                    }
                }
            }
            return -1f;
        }

        // TargetNearDeath
        private bool SatisfiesTag_TargetNearDeath(Senses senses)
        {
            if (senses != null && senses.Target != null)
            {
                Health targetHealth = senses.Target.GetComponent<Health>();
                // TargetNearDeathPercent is compared directly to CurrentHealthPercent, so the
                // setting must use the same scale.
                if (targetHealth != null && targetHealth.CurrentHealthPercent <= Settings.TargetNearDeathPercent)
                {
                    return true;
                }
            }
            return false;
        }

        // Surrendered
        private bool SatisfiesTag_Surrendered(AIController ai)
        {
            return ai != null && ai.HasSurrendered;
        }

        // NotSurrendered
        private bool SatisfiesTag_NotSurrendered(AIController ai)
        {
            return !SatisfiesTag_Surrendered(ai);
        }

        // Surrendering
        private bool SatisfiesTag_Surrendering(AIController ai)
        {
            return ai != null && ai.State<AISurrender>().IsActive();
        }

        // NotSurrendering
        private bool SatisfiesTag_NotSurrendering(AIController ai)
        {
            return !SatisfiesTag_Surrendering(ai);
        }

        /// <summary>
        /// Maps each tag to its check and passes in the component of the character that the check
        /// needs. Every enum member has a case, so the exception is reached only for a value
        /// outside the enum.
        /// </summary>
        private bool SatisfiesTag(CharacterAudio charAudio, VOLineTags tag)
        {
            switch (tag)
            {
                case VOLineTags.Group: return SatisfiesTag_Group(charAudio.AIControllerComp);

                case VOLineTags.Aware: return SatisfiesTag_Aware(charAudio.SensesComp);
                case VOLineTags.Unaware: return SatisfiesTag_Unaware(charAudio.SensesComp);

                case VOLineTags.SenseSight: return SatisfiesTag_SenseSight(charAudio.SensesComp);
                case VOLineTags.SenseSound: return SatisfiesTag_SenseSound(charAudio.SensesComp);
                case VOLineTags.SenseNear: return SatisfiesTag_SenseNear(charAudio.SensesComp);
                case VOLineTags.SenseFar: return SatisfiesTag_SenseFar(charAudio.SensesComp);
                case VOLineTags.SenseMinor: return SatisfiesTag_SenseMinor(charAudio.SensesComp);
                case VOLineTags.SenseMajor: return SatisfiesTag_SenseMajor(charAudio.SensesComp);
                case VOLineTags.SenseGunShot: return SatisfiesTag_SenseGunShot(charAudio.SensesComp);
                case VOLineTags.SenseCorpse: return SatisfiesTag_SenseCorpse(charAudio.SensesComp);
                case VOLineTags.SenseCharacterKill: return SatisfiesTag_SenseCharacterKill(charAudio.SensesComp);

                case VOLineTags.Dead: return SatisfiesTag_Dead(charAudio.HealthComp);
                case VOLineTags.Alive: return SatisfiesTag_Alive(charAudio.HealthComp);
                
                case VOLineTags.DamageExplosive: return SatisfiesTag_DamageExplosive(charAudio.HealthComp);
                case VOLineTags.DamageSleep: return SatisfiesTag_DamageSleep(charAudio.HealthComp);

                case VOLineTags.TargetHideInCover: return SatisfiesTag_TargetHideInCover(charAudio.SensesComp);
                case VOLineTags.TargetHideInCoverLongTime: return SatisfiesTag_TargetHideInCoverLongTime(charAudio.SensesComp);
                case VOLineTags.TargetNearDeath: return SatisfiesTag_TargetNearDeath(charAudio.SensesComp);

                case VOLineTags.Surrendered: return SatisfiesTag_Surrendered(charAudio.AIControllerComp);
                case VOLineTags.NotSurrendered: return SatisfiesTag_NotSurrendered(charAudio.AIControllerComp);
                case VOLineTags.Surrendering: return SatisfiesTag_Surrendering(charAudio.AIControllerComp);
                case VOLineTags.NotSurrendering: return SatisfiesTag_NotSurrendering(charAudio.AIControllerComp);
            }

            throw new NotImplementedException("VOLineTags check not implemented for tag " + tag.ToString());
        }

        /// <summary>
        /// Stops at the first failing tag; a line with no tags is satisfied by any character.
        /// </summary>
        public bool SatisfiesAllTags(CharacterAudio charAudio)
        {
            for (int i = 0; i < Tags.Count; i++)
            {
                VOLineTags tag = Tags[i];
                if (SatisfiesTag(charAudio, tag) == false)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Only a successful play stamps the line's LastPlayedTime and the manager-wide start time,
        /// so a failed play uses up neither cooldown.
        /// </summary>
        public AudioSetInstance PlayAudioSet(AudioSet audioSet, GameObject audioSourceObj, CharacterAudio charAudio)
        {
            AudioSetInstance instance = audioSet.Play(audioSourceObj);
            if (instance != null)
            {
                float curTime = UnityEngine.Time.time;
                LastPlayedTime = curTime;
                Instance.mLastVOLineStartTime = curTime;

                // The character's current line is recorded only while its CharacterAudio is
                // enabled and active; CanStartLine reads these fields to compare priorities.
                if (charAudio.enabled && charAudio.gameObject.activeInHierarchy)
                {
                    charAudio.LastVOInstance = instance;
                    charAudio.LastVOLine = this;
                }
            }
            else
            {
                 VODebugLog("Tried playing VO line, but AudioSet failed to play. " + Def.DefinitionName);
            }

            return instance;
        }

        /// <summary>
        /// Returns null for VOVoices.None, but TryPlayVOLine filters that voice out before any line
        /// is queued.
        /// </summary>
        public AudioSet SelectAudioSet(CharacterAudio charAudio)
        {
            switch (charAudio.VOVoice)
            {
                case VOVoices.SOV01: return Def.AudioSet_SOV01;
                case VOVoices.SOV02: return Def.AudioSet_SOV02;
                case VOVoices.US01: return Def.AudioSet_US01;
                case VOVoices.US02: return Def.AudioSet_US02;
                case VOVoices.US03: return Def.AudioSet_US03;
                case VOVoices.US04: return Def.AudioSet_US04;
            }
            return null;
        }
    }

    /// <summary>
    /// A line waiting to start, with its audio set and source captured at queue time.
    /// ExpirationTime is the queue time plus the definition's MaxDelayTime: a line queued at 12.0
    /// with a delay of 1.5 is dropped after 13.5 if it hasn't started by then.
    /// </summary>
    private class DeferredVOLine
    {
        public VOLine           Line;
        public CharacterAudio   CharAudio;
        public AudioSet         SelectedAudioSet;
        public GameObject       AudioSourceObject;
        public float            ExpirationTime;
        /// <summary>
        /// Shields the line from the expiry check on the first Update pass that sees it, and is
        /// cleared if the line survives that pass.
        /// </summary>
        public bool             JustAdded;
        public DeferredVOLine(VOLine line, CharacterAudio charAudio)
        {
            Line = line;
            CharAudio = charAudio;
            SelectedAudioSet = line.SelectAudioSet(charAudio);
            AudioSourceObject = charAudio.VOAudioSource;
            ExpirationTime = Time.time + line.Def.MaxDelayTime;
            JustAdded = true;
        }
        public void Reset()
        {
            Line = null;
            CharAudio = null;
            SelectedAudioSet = null;
            AudioSourceObject = null;
        }
    }

    /// <summary>
    /// Tracks a started line so Update can stop it on death and remove it once its instance
    /// finishes; AtMaxSimultaneous counts these too.
    /// </summary>
    private class PlayingVOLine
    {
        public VOLine           Line;
        public AudioSet         Set;
        public CharacterAudio   CharAudio;
        public AudioSetInstance Instance;

        public PlayingVOLine(VOLine line, AudioSet set, CharacterAudio charAudio, AudioSetInstance inst)
        {
            Line = line;
            Set = set;
            CharAudio = charAudio;
            Instance = inst;
        }

        public void Reset()
        {
            Line = null;
            Set = null;
            CharAudio = null;
            Instance = null;
        }
    }

    private VOSettingsDef                           mSettingsDef;

    private Dictionary<VOEvents, List<VOLine>>      VOLines;
    /// <summary>
    /// AddDeferredLine keeps this sorted by ascending priority, and Update walks it backwards, so
    /// higher-priority lines get the first chance to start.
    /// </summary>
    private List<DeferredVOLine>                    DeferredLines = new List<DeferredVOLine>(16*2);      // should check MaxDeferredLines before adding!
    private List<PlayingVOLine>                     PlayingLines = new List<PlayingVOLine>(8);

    public static VOSettingsDef Settings { get; private set; }

    /// <summary>
    /// Assigned at the end of Awake and cleared in OnDestroy; the static entry points and
    /// VOLine.PlayAudioSet go through it.
    /// </summary>
    private static VOManager Instance;

    /// <summary>
    /// Shared across all characters; starting at 0 blocks every line until Time.time reaches
    /// MinTimeBetweenLineStarts.
    /// </summary>
    private float               mLastVOLineStartTime = 0f; // cooldown


    void Awake()
    {
        InitVOSettings();
        InitVOLines();

        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
        Settings = null;
        
        DeinitVOLines();
    }

    private void InitVOSettings()
    {
        Settings = DefinitionManager.Get<VOSettingsDef>("VO_SETTINGS");
    }

    private void InitVOLines()
    {
        // The custom comparer lets enum keys hash and compare without boxing.
        VOLines = new Dictionary<VOEvents, List<VOLine>>(VOEventsComparer.Instance);
        foreach (VOLineDef lineDef in DefinitionManager.GetDefinitions<VOLineDef>())
        {
            VOLine line = new VOLine(lineDef);
            // Lines are grouped by event in the order DefinitionManager returns them, and that
            // order decides ties in SelectBestLine.
            if (VOLines.ContainsKey(lineDef.VOEvent) == true)
            {
                VOLines[lineDef.VOEvent].Add(line);
            }
            else
            {
                VOLines[lineDef.VOEvent] = new List<VOLine>();
                VOLines[lineDef.VOEvent].Add(line);
            }
        }
    }

    private void DeinitVOLines()
    {
        foreach (DeferredVOLine deferredLine in DeferredLines)
        {
            deferredLine.Reset();
        }
        DeferredLines.Clear();

        foreach (PlayingVOLine playingLine in PlayingLines)
        {
            playingLine.Reset();
        }
        PlayingLines.Clear();

        foreach (List<VOLine> lineList in VOLines.Values)
        {
            foreach (VOLine line in lineList)
            {
                line.Def = null;
            }
            lineList.Clear();
        }
        VOLines.Clear();
    }

    private bool AtMaxSimultaneous(VOLine line)
    {
        // A MaxSimultaneousGroup of zero or less means no limit. Otherwise this VOLine's copies,
        // both playing and queued, are counted by identity: with a limit of 2, one playing copy
        // and one deferred copy give 2 >= 2, so a third request is refused.
        if (line.Def.MaxSimultaneousGroup > 0)
        {
            int groupCount = 0;

            for (int i = 0; i < PlayingLines.Count; i++)
            {
                if (PlayingLines[i].Line == line)
                {
                    groupCount++;
                }
            }

            for (int i = 0; i < DeferredLines.Count; i++)
            {
                if (DeferredLines[i].Line == line)
                {
                    groupCount++;
                }
            }

            if (groupCount >= line.Def.MaxSimultaneousGroup)
            {
                return true;
            }
        }
        return false;
    }
    
    private bool CanStartLine(VOLine line, CharacterAudio charAudio)
    {
        // if less than 0.2s elapsed since last message, don't play
        if (UnityEngine.Time.time - mLastVOLineStartTime < MinTimeBetweenLineStarts)
        {
            return false;
        }

        // if less than MinRepeatTime since this message was played, don't play
        if (UnityEngine.Time.time - line.LastPlayedTime < line.Def.MinRepeatTime)
        {
            return false;
        }

        // if char is already playing a line with a high enough priority, don't play
        if (charAudio.LastVOInstance != null && charAudio.LastVOInstance.IsPlaying)
        {
            // Ties block as well, so the new line needs a strictly higher priority; a 5 can't
            // start while the character plays a 5, but a 6 can.
            if (line.Def.Priority <= charAudio.LastVOLine.Def.Priority)
            {
                return false;
            }
        }

        return true;
    }

    private VOLine SelectBestLine(List<VOLine> lines, CharacterAudio charAudio)
    {
        VOLine result = null;
        // Starting at -1 lets a line with no tags win when it is the only satisfied one.
        int resultTagCount = -1;

        for (int i = 0; i < lines.Count; i++)
        {
            VOLine line = lines[i];

            int tagCount = line.Tags.Count;
            // Tags are checked only for lines with more tags than the current best, so the most
            // specific satisfied line wins and an equal count keeps the earlier line. For example,
            // satisfied lines with 0, 2 and 2 tags yield the first 2-tag line.
            if (tagCount > resultTagCount && line.SatisfiesAllTags(charAudio))
            {
                result = line;
                resultTagCount = tagCount;
            }
        }

        return result;
    }

    private void TryPlayVOLineImpl(VOEvents voEvent, CharacterAudio charAudio)
    {
        List<VOLine> validLines;
        if (VOLines.TryGetValue(voEvent, out validLines) == true)
        {
            if (validLines != null && validLines.Count > 0)
            {
                VOLine line = SelectBestLine(validLines, charAudio);
                // The limit counts lines already playing or queued, not including this new one.
                if (line != null && AtMaxSimultaneous(line) == false)
                {
                    AddDeferredLine(new DeferredVOLine(line, charAudio));
                }
            }
        }
    }

    public static void TryPlayVOLine(VOEvents voEvent, CharacterAudio charAudio)
    {
        // Does nothing before Awake, after OnDestroy, for a null CharacterAudio, or for a
        // character whose voice is None.
        if (Instance != null && charAudio != null && charAudio.VOVoice != VOVoices.None)
        {
            Instance.TryPlayVOLineImpl(voEvent, charAudio);
        }
    }

    /// <summary>
    /// Only queued lines are redirected; lines already playing keep the source they started on.
    /// </summary>
    public static void ReplaceCharacterAudioSource(CharacterAudio charAudio, GameObject replacementSource)
    {
        if (Instance != null)
        {
            for (int i = 0; i < Instance.DeferredLines.Count; i++)
            {
                DeferredVOLine line = Instance.DeferredLines[i];
                if (line != null && line.CharAudio == charAudio)
                {
                    line.AudioSourceObject = replacementSource;
                }
            }
        }
    }

    private void AddDeferredLine(DeferredVOLine newLine)
    {
        // Once MaxDeferredLines are queued, further requests are dropped with no log.
        if (DeferredLines.Count < MaxDeferredLines)
        {
            int index = 0;
            for (; index < DeferredLines.Count; index++)
            {
                // Stops at the first entry with equal or higher priority, so the list stays
                // ascending and the new line goes before equal ones. Inserting 3 into 1, 3, 5
                // gives 1, 3(new), 3, 5, and since Update reads from the end, the older 3 is tried
                // first.
                if (newLine.Line.Def.Priority <= DeferredLines[index].Line.Def.Priority)
                {
                    break;
                }
            }

            DeferredLines.Insert(index, newLine);
        }
    }

    void Update()
    {
        // manage playing lines first
        for (int i = PlayingLines.Count - 1; i >= 0; i--)
        {
            PlayingVOLine playingLine = PlayingLines[i];

            bool shouldRemove = false;

            // if characteraudio is dead
            if (playingLine.Line.Def.StopOnDeath)
            {
                if (playingLine.CharAudio == null || playingLine.CharAudio.HealthComp == null || playingLine.CharAudio.HealthComp.CurrentHealth <= 0.0f)
                {
                    // A stopped line is removed by the check below once its instance reports it is
                    // no longer playing.
                    playingLine.Set.Stop(playingLine.Instance);
                }
            }

            // if line is no longer playing
            if (playingLine == null || playingLine.Instance == null || playingLine.Instance.IsPlaying == false)
            {
                shouldRemove = true;
            }

            // if we should remove this line, remove it
            if (shouldRemove == true)
            {
                PlayingLines.RemoveAt(i);
            }
        }

        // manage deferred lines
        for (int i = DeferredLines.Count-1; i >=0; i--)
        {
            DeferredVOLine deferredLine = DeferredLines[i];

            bool shouldRemove = false;

            // if this deferred line exceeds expiration time
            if (deferredLine == null || (deferredLine.JustAdded == false && (UnityEngine.Time.time > deferredLine.ExpirationTime)))
            {
                shouldRemove = true;
            }

            // if this deferred line's character audio is no longer valid
            else if (deferredLine.CharAudio == null)
            {
                shouldRemove = true;
            }

            // if we can play a line
            else if (CanStartLine(deferredLine.Line, deferredLine.CharAudio) == true)
            {
                // if this voline is not meant to avoid revalidation (the character might have died in the time between deferral and now), or if this voline passes tag re-validation
                if (deferredLine.Line.Def.RequireTagRevalidation == false || deferredLine.Line.SatisfiesAllTags(deferredLine.CharAudio) == true)
                {
                    AudioSetInstance playingLine = deferredLine.Line.PlayAudioSet(deferredLine.SelectedAudioSet, deferredLine.AudioSourceObject, deferredLine.CharAudio);
                    if (playingLine != null)
                    {
                        PlayingLines.Add(new PlayingVOLine(deferredLine.Line, deferredLine.SelectedAudioSet, deferredLine.CharAudio, playingLine));
                    }
                }
                // Once a line has been allowed to start, it leaves the queue and isn't retried,
                // even if revalidation failed or the audio set didn't play.
                shouldRemove = true;
            }

            // if we should remove this line, remove it
            if (shouldRemove == true)
            {
                DeferredLines.RemoveAt(i);
            }
            else
            {
                // A line that couldn't start yet stays queued and loses its first-pass protection
                // from expiry.
                deferredLine.JustAdded = false;
            }
        }
    }

    private class VOEventsComparer : IEqualityComparer<VOEvents>
    {
        public static readonly VOEventsComparer     Instance = new VOEventsComparer();

        public bool Equals(VOEvents x, VOEvents y)
        {
            // for enums, Object.Equals() will call Object.GetType(), which causes garbage, hence this custom comparer...
            return x == y;
        }

        public int GetHashCode(VOEvents obj)
        {
            // just cast to int, instead of boxing...
            return (int)obj;
        }
    }

    /// <summary>
    /// Because of the Conditional attribute, calls and their argument expressions are left out
    /// unless ENABLE_VO_DEBUG_LOGGING is defined where the call is made.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_VO_DEBUG_LOGGING")]
    private static void VODebugLog(string logText)
    {
        UnityEngine.Debug.Log(logText);
    }
}
