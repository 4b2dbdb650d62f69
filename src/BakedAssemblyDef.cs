using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Baked version of AssemblyDef
/// </summary>
[System.Serializable]
public class BakedAssemblyDef : Definition
{
    /// <summary>
    /// List of variants of this assembly for every design option.
    /// </summary>
    public DesignVariant[] Variants;

    /// <summary>
    /// Art assembly to use.
    /// </summary>
    public AssemblyMetadata ArtMetadata;

    /// <summary>
    /// Path to the bake prefab.
    /// </summary>
    public string BakedPrefabPath;

    /// <summary>
    /// Path to the bake level assets asset.
    /// </summary>
    public string BakedLevelPath;

    /// <summary>
    /// Stores stats and list of baked resources.
    /// </summary>
    public BakedAssemblyResources BakedResources;

    // Baked in setting to disable the assembly.
    public bool IsDisabled;

	// Design variance for a baked assembly
	[System.Serializable]
	public class DesignVariant
	{
        // Identifies a variant of the major and minor id.
        public string Name;

        // Id for the assembly
        public string AssemblyId;
	
		// Tag set
		public AssemblyTag[] TagSet;
	
		// Art file
		public AssemblyMetadata DesMetadata;
	
		// Difficult level
		public AssemblyTag Difficulty = AssemblyTag.DiffNone;

        // Min enemy spawns
        public int MinEnemySpawns;

        // Max enemy spawns
        public int MaxEnemySpawns;

        // spawn probabilities based on difficulty setting, also see GetSpawnProbabilityForDifficulty
        public float[] SpawnProbabilities = new float[] { 1.0f, 1.0f, 1.0f, 1.0f};

		public bool HasTag(AssemblyTag tag)
		{
			if (TagSet != null)
			{
				for(int i = 0; i < TagSet.Length; ++i)
				{
					if (TagSet[i] == tag)
					  return true;
				}
			}
			return false;
		}		
		
		/// <summary>
		/// True only if every tag is present. An empty sequence yields true.
		/// </summary>
		public bool HasTags(IEnumerable<AssemblyTag> tags)
		{
			foreach(AssemblyTag tag in tags)
			{
				if (!HasTag(tag))
				  return false;
			}
			return true;
		}

        /// <summary>
        /// Maps a difficulty tag to its slot in SpawnProbabilities. DiffNone is index 0 and the
        /// next three tags are 1 to 3, so these four tags must stay consecutive in the enum. Any
        /// other tag throws instead of reading outside the array.
        /// </summary>
        public float GetSpawnProbabilityForDifficulty(AssemblyTag tag)
        {
            if( tag < AssemblyTag.DiffNone || tag >= AssemblyTag.DiffNone + 4 )
            {
                throw new System.ArgumentException("Tag is not a difficulty: " + tag);
            }
            return SpawnProbabilities[tag - AssemblyTag.DiffNone];
        }

	}

    /// <summary>
    /// Rebuilds this bake entry from the design def and skips variants whose Disable field is
    /// specified. Percent odds become fractions, e.g. a Diff2Prob of 50 becomes 0.5. When no
    /// variant survives, the assembly is marked disabled.
    /// </summary>
    public void FromAssemblyDef(AssemblyDef def)
    {
		List<DesignVariant> dvs = new List<DesignVariant>();
        for(int i = 0; i < def.Variants.Length; ++i)
        {
            AssemblyDef.DesignVariant codeDV = def.Variants[i];

            // Bail if skipped
            if (DMString.IsSpecified(codeDV.Disable))
            {
                continue;
            }

            // Create the bake object
			DesignVariant dv = new DesignVariant();
			dv.DesMetadata = codeDV.DesMetadata;
			dv.TagSet = codeDV.TagSet;
			dv.Difficulty = codeDV.Difficulty;
            dv.Name = codeDV.Name;
            dv.AssemblyId = codeDV.AssemblyId;
			dv.MinEnemySpawns = codeDV.MinEnemySpawns;
			dv.MaxEnemySpawns = codeDV.MaxEnemySpawns;
            dv.SpawnProbabilities = new float[] 
            {
                codeDV.DiffNoneProb / 100.0f,
                codeDV.Diff1Prob / 100.0f,
                codeDV.Diff2Prob / 100.0f,
                codeDV.Diff3Prob / 100.0f
            };
			dvs.Add(dv);
		}

        Variants = dvs.ToArray();
        Identifier = def.BakedIdentifier;
		ArtMetadata = def.ArtMetadata;
        IsDisabled = def.IsDisabled || dvs.Count == 0;
    }

    /// <summary>
    /// Returns the first variant with an exactly matching Name, or null when there is none or
    /// Variants is unset.
    /// </summary>
    public DesignVariant FindVariant(string name)
    {
        if (Variants != null)
        {
            foreach (DesignVariant dv in Variants)
            {
                if (dv.Name == name)
                {
                    return dv;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns true if the bake is out of date (i.e. assembly has been newly compiled since last bake or bake has never occurred)
    /// </summary>
    public bool IsBakeOutOfDate()
    {
        // Bake doesn't exist
        if (ArtMetadata == null ||
            BakedResources == null ||
            DMString.IsUnspecified(BakedPrefabPath) ||
            BakedResources.LastBakeTime <= ArtMetadata.LastCompileTime ||
            BakedResources.BakeVersion < BakedAssemblyResources.CurrentVersion)
        {
            return true;
        }

        // Check each variant for recompile
        foreach (DesignVariant dv in Variants)
        {
            // A missing art or bake record, an empty prefab path or an older bake version makes
            // the bake stale. So does a variant without design metadata, or one compiled at or
            // after the last bake. Equal times count as stale.
            if (dv.DesMetadata == null ||
                BakedResources.LastBakeTime <= dv.DesMetadata.LastCompileTime)
            {
                return true;
            }
        }

        // No recompile of art or design, bake is up to date
        return false;
    }
}	
