/*
 * Picks a randomization definition by difficulty and applies it to level objects. Activator lists
 * are thinned by switching off random members until the desired number remains. Spawn lists are
 * filled from a sequence of type indices: the sequence is built from the desired counts, shuffled,
 * padded with type 0, and then handed out one entry per spawn in priority order. Shortfalls are
 * appended to the caller's StringBuilder when one is given. Definitions are loaded on first use
 * and kept in a static cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ObjectRandomizationManager
{
    private static ObjectRandomizationDef[] RandomizationDefs = null;
    static void InitDefs()
    {
        if( RandomizationDefs == null )
        {
            RandomizationDefs = DefinitionManager.GetDefinitions<ObjectRandomizationDef>();
        }
    }

    public static ObjectRandomizationDef SelectRandomDef(LevelDef.LevelTypes levelType)
    {
        InitDefs();

        if (RandomizationDefs.Length > 0)
        {
            int difficultyIndex = DifficultyManager.CurrentDifficulty;
            // Tutorial levels always use the lowest difficulty.
            if ( levelType == LevelDef.LevelTypes.Tutorial )
            {
                difficultyIndex = 0;
            }

            int maxDifficultyIndex = 0;
            for (int defIndex = 0; defIndex < RandomizationDefs.Length; defIndex++)
            {
                maxDifficultyIndex = Mathf.Max(maxDifficultyIndex, RandomizationDefs[defIndex].DifficultyIndex);
            }

            // For example, with definitions at indices 0, 1 and 2, a current difficulty of 5
            // becomes 2 and a negative difficulty becomes 0.
            difficultyIndex = Mathf.Clamp(difficultyIndex, 0, maxDifficultyIndex);

            // The random pick covers every position from the first to the last match, so
            // definitions that share an index are expected to sit together. For example, indices
            // [0,1,1,2] at difficulty 1 give positions 1 or 2.
            int firstDefIndex = -1;
            int lastDefIndex = -1;
            for (int defIndex = 0; defIndex < RandomizationDefs.Length; defIndex++)
            {
                if (RandomizationDefs[defIndex].DifficultyIndex == difficultyIndex)
                {
                    if (firstDefIndex < 0)
                    {
                        firstDefIndex = defIndex;
                    }
                    lastDefIndex = defIndex;
                }
            }

            // The integer Range excludes its maximum, hence the +1. If no definition matches, as
            // with indices 0 and 2 at difficulty 1, the first definition is used.
            int defIndexToUse = firstDefIndex >= 0 ? UnityEngine.Random.Range(firstDefIndex, lastDefIndex+1) : 0;
            return RandomizationDefs[defIndexToUse];
        }

        return null;
    }

    public static void ApplyRandomization(List<ObjectRandomizationActivator> objects, ref StringBuilder errorStr)
    {
        // Every enum value is processed, None included.
        ObjectRandomizationActivator.ObjectType[] allTypes = Enum.GetValues(typeof(ObjectRandomizationActivator.ObjectType)) as ObjectRandomizationActivator.ObjectType[];

        foreach (ObjectRandomizationActivator.ObjectType type in allTypes)
        {
            List<ObjectRandomizationActivator> objectsOfType = objects.FindAll(x => x.ActivatorType == type);
            ApplyRandomization(objectsOfType, type, ref errorStr);
        }
    }
    
    private static void ApplyRandomization(List<ObjectRandomizationActivator> objects, ObjectRandomizationActivator.ObjectType type, ref StringBuilder errorStr)
    {
        ObjectRandomizationDef def = LevelFlow.Instance.CurrentRandomizationDef;
        if( def != null )
        {
            int desiredCount = 0;

            // Only Explodable takes a count from the definition. Every other type keeps 0, so all
            // of its objects are switched off.
            switch (type)
            {
                case ObjectRandomizationActivator.ObjectType.Explodable:
                    desiredCount = def.NumExplodables;
                    break;
            }

            SetDesiredNumberActive( objects, type, desiredCount, ref errorStr );
        }
    }

    private static void SetDesiredNumberActive(List<ObjectRandomizationActivator> objectList, ObjectRandomizationActivator.ObjectType type, int desiredNumActive, ref StringBuilder errorStr)
    {
        int totalNum = objectList.Count;
        // Objects are only ever switched off here. When there are fewer than desired, the
        // shortfall is only reported.
        if (totalNum > desiredNumActive)
        {
            int numToRemove = totalNum - desiredNumActive;

            // Picks come from a copy, so the caller's list is left intact, and each picked object
            // is removed from the copy so it cannot be picked twice.
            List<ObjectRandomizationActivator> listCopy = new List<ObjectRandomizationActivator>(objectList);
            for (int numRemoved = 0; numRemoved < numToRemove; numRemoved++)
            {
                int randomIndex = UnityEngine.Random.Range(0, listCopy.Count);
                listCopy[randomIndex].gameObject.SetActive(false);
                listCopy.RemoveAt(randomIndex);
            }
        }
        else if (errorStr != null && desiredNumActive > totalNum)
        {
            errorStr.AppendFormat("{0}: desired ({1}) / had ({2}).", type, desiredNumActive, totalNum);
        }
    }    

    public static void ApplyRandomization(List<ObjectRandomizationSpawn> objectSpawns, List<int> extraCountsList, ref StringBuilder errorStr)
    {
        List<int> countsList = new List<int>();
        // With no current definition the list stays empty, so every spawn is padded with type 0.
        ObjectRandomizationSpawn.GetDesiredCounts(countsList);

        // apply extras
        if (extraCountsList != null)
        {
            // Extras are added index by index over the shorter of the two lists, and the result is
            // floored at zero. For example, a count of 3 with an extra of -5 gives 0.
            for (int typeIndex = 0; typeIndex < countsList.Count && typeIndex < extraCountsList.Count; typeIndex++)
            {
                countsList[typeIndex] += extraCountsList[typeIndex];
                countsList[typeIndex] = Mathf.Max(countsList[typeIndex],0);
            }
        }

        // The spawns are upcast so that all three spawn kinds share one sequence path.
        List<RandomizationSpawnBase> rzSpawns = objectSpawns.ConvertAll( x => ((RandomizationSpawnBase) x) );
        GenerateAndApplySequence( rzSpawns, countsList, ref errorStr );
    }  

    public static void ApplyRandomization( List<RewardRandomizationSpawn> objectSpawns, ref StringBuilder errorStr )
    {
        List<int> countsList;
        RewardRandomizationSpawn.GetDesiredCounts( out countsList );

        List<RandomizationSpawnBase> rzSpawns = objectSpawns.ConvertAll( x => ((RandomizationSpawnBase) x) );
        GenerateAndApplySequence( rzSpawns, countsList, ref errorStr );
    }

    public static void ApplyRandomization( List<SecurityRandomizationSpawn> objectSpawns, ref StringBuilder errorStr )
    {
        List<int> countsList;
        SecurityRandomizationSpawn.GetDesiredCounts( out countsList );

        List<RandomizationSpawnBase> rzSpawns = objectSpawns.ConvertAll( x => ((RandomizationSpawnBase) x) );
        GenerateAndApplySequence( rzSpawns, countsList, ref errorStr );
    }

    private static void GenerateAndApplySequence( List<RandomizationSpawnBase> objectSpawns, List<int> countsList, ref StringBuilder errorStr )
    {
        List<int> sequence;
        GetObjectSequence( out sequence, countsList, objectSpawns.Count );

        ApplySequence( objectSpawns, sequence, ref errorStr );
    }
    
    private static void ApplySequence(List<RandomizationSpawnBase> objectSpawns, List<int> sequence, ref StringBuilder errorStr)
    {
        // Sort by priority
        objectSpawns.Shuffle();
        EnsurePriorityOrder( ref objectSpawns );

        int totalCount = objectSpawns.Count;

        // Nothing is applied when there are fewer entries than spawns.
        if (sequence.Count < totalCount)
        {
            if (errorStr != null)
            {
                errorStr.Append("generated sequence is shorter that the number of spawn points to fill");
            }
            return;
        }
        else if (totalCount < sequence.Count && errorStr != null)
        {
            errorStr.AppendFormat("desired ({0}) / had ({1}).", sequence.Count, totalCount);
        }

        for (int objIndex = 0; objIndex < totalCount; objIndex++)
        {
            objectSpawns[objIndex].SelectObject(sequence[objIndex]);
        }
    }

    private static void GetObjectSequence(out List<int> sequence, List<int> counts, int length)
    {
        // The length only sets the initial capacity; the list may grow past it.
        sequence = new List<int>(length);

        for(int countIndex = 0; countIndex < counts.Count; countIndex++)
        {
            AddToSequence( sequence, counts[countIndex], countIndex );
        }

        // Shuffling happens before padding, so the padded type 0 entries sit at the end and go to
        // the lowest-priority spawns. For example, counts [0,1,1] with length 4 give something
        // like [2,1,0,0].
        sequence.Shuffle();
        PadSequenceToLength(sequence, length);
    }

    private static void PadSequenceToLength(List<int> sequence, int length)
    {
        // A negative gap adds nothing, because the loop does not run.
        int segmentCount = length - sequence.Count;
        AddToSequence( sequence, segmentCount, 0 ); // 0th index should always be the none
    }

    private static void AddToSequence(List<int> sequence, int number, int type)
    {
        for (int index = 0; index < number; index++)
        {
            sequence.Add(type);
        }
    }

    private static void EnsurePriorityOrder( ref List<RandomizationSpawnBase> spawns )
    {
        spawns.Sort( delegate( RandomizationSpawnBase a, RandomizationSpawnBase b )
        {
            // The arguments are compared in reverse order, which sorts by descending Priority.
            return b.Priority.CompareTo( a.Priority );
        } );
    }
}
