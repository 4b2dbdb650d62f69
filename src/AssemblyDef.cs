/*
 * Describes one assembly: an art prefab plus design variants, each with its own design prefab,
 * metadata, tag set, difficulty and enemy spawn limits. Validate checks the art prefab, every
 * variant, their metadata, doors and navmeshes, logging each problem and returning false. A prefab
 * that fails the compile check also sets IsDisabled on the definition. FindVariant and
 * ReferencesPrefab search the variants by name or by prefab reference. The private static helpers
 * build sorted, de-duplicated tag arrays from a separated tag string, vent doors, bounds widths
 * and underscore-separated file names, and pick the highest difficulty tag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

[Serializable]
public class AssemblyDef : Definition
{
    [Serializable]
    public class DesignVariant
    {
        public string Disable;
        public string Name;
        public string AssemblyId;
        public string Tags;
        /// <summary>
        /// HasTag reads this array; it starts empty, and HasTag also treats null as having no tags.
        /// </summary>
        public AssemblyTag[] TagSet = new AssemblyTag[0];
        public AssemblyTag Difficulty = AssemblyTag.DiffNone;
        public int DiffNoneProb = 100, Diff1Prob = 100, Diff2Prob = 100, Diff3Prob = 100;
        public int MinEnemySpawns = 2, MaxEnemySpawns = 8;

        private GameObject mDesignPrefab = null;  // public accessor is DesPrefab
        [SerializeField] string DesignPrefabPath;
        public AssemblyMetadata DesMetadata;

        public GameObject DesPrefab { get { return mDesignPrefab; } set { mDesignPrefab = value; } }

        /// <summary>
        /// Does a linear scan of TagSet for an exact enum match.
        /// </summary>
        public bool HasTag(AssemblyTag tag)
        {
            if (TagSet != null)
            {
                for (int i = 0; i < TagSet.Length; i++)
                {
                    if ((TagSet[i]) == tag)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every tag must be present; an empty sequence returns true.
        /// </summary>
        public bool HasTags(IEnumerable<AssemblyTag> tags)
        {
            foreach (AssemblyTag tag in tags)
            {
                if (!HasTag(tag))
                    return false;
            }
            return true;
        }
    }

    public string BakedIdentifier;
	public DesignVariant[] Variants;

	public bool IsDisabled = false;

	private GameObject mArtPrefab = null;  // public accessor is ArtPrefab
	public string ArtPrefabPath;
	public AssemblyMetadata ArtMetadata;

	public float LightmapDensity = 0;
	
	public GameObject ArtPrefab { get { return mArtPrefab; } set { mArtPrefab = value; } }

	/// <summary>
	/// Only the art prefab is checked, so this can be true while design prefabs are still unset.
	/// </summary>
	public bool ArePrefabsLoaded
	{
		get
		{
			return mArtPrefab != null;
		}
	}
	
    public static void ClearDirectoryCache()
    {
    }

	public static AssemblyDef Get(string id)
	{
		return DefinitionManager.Get<AssemblyDef>(id);
	}
	
	/// <summary>
	/// Returns the first variant whose Name matches exactly, case-sensitively, or null when none
	/// does.
	/// </summary>
	public DesignVariant FindVariant(string name)
	{
		foreach (DesignVariant v in Variants)
		{
			if (v.Name == name)
				return v;
		}
		return null;
	}

	/// <summary>
	/// Compares by reference, the art prefab first and then each variant's design prefab. Passing
	/// null returns true when any of those slots is unassigned.
	/// </summary>
	public bool ReferencesPrefab(GameObject prefab)
	{
		if (ArtPrefab == prefab)
            return true;

		foreach (var variant in Variants)
		{
			if (variant.DesPrefab == prefab)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Keeps checking after a failure so that every problem is logged in one pass. A null variant
	/// is logged but does not by itself make the result false.
	/// </summary>
	public override bool Validate()
	{
		bool valid = base.Validate();

		if(Variants.Length == 0)
		{
			DMDebug.LogWarning("Assembly {0} has no design variants.", Identifier);
			valid = false;
		}

        // Set when any variant lacks a non-empty serialized navmesh, and reported once after the
        // loop.
        bool navEmpty = false;
		foreach (AssemblyDef.DesignVariant v in Variants)
		{
			if(v != null)
			{
				if (!validatePrefab(v.DesPrefab))
				{
					DMDebug.LogError("Assembly {0}, variant {1} has no/invalid Design Prefab.", Identifier, v.Name);
					valid = false;
				}

                if (v.DesMetadata == null || v.DesMetadata.SerializedNavMesh == null || v.DesMetadata.SerializedNavMesh.IsEmpty())
                {
                    navEmpty = true;
                }

                if (v.DesMetadata == null)
                {
                    DMDebug.LogError("Assembly {0}, variant {1} is missing assembly design metadata.", Identifier, v.Name);
                    valid = false;
                }
                else if (v.DesMetadata.Doors.Length == 0)
                {
                    DMDebug.LogError("Assembly {0}, variant {1} is has no doors defined.", Identifier, v.Name);
                    valid = false;
                }
			}
			else
			{
				DMDebug.LogError("Assembly {0}, NULL variant.", Identifier);
			}
		}

		if(!validatePrefab(ArtPrefab))
		{
			DMDebug.LogError("Assembly Definition {0} has no/invalid Art Prefab.", Identifier);
			valid = false;
		}
		
		// The chain is exclusive: the navmesh error is only reported when art metadata exists, and
		// the warning about doors in the art prefab only appears when both earlier checks pass.
		if (ArtMetadata == null)
		{
			DMDebug.LogError("Assembly Definition {0} is missing assembly art metadata.", Identifier);
			valid = false;
		}
        else if (navEmpty)
        {
            DMDebug.LogError("Assembly Definition {0} doesn't have a navmesh for all design variants.", Identifier);
            valid = false;
        }
        else if (ArtMetadata.Doors.Length > 0)
        {
            DMDebug.LogWarning("Assembly Definition {0} has Doors defined in the Art prefab, not Design prefab.", Identifier);
        }

		return valid;
	}

	// Ensure that the prefab has AssemblyInstance and HierarchicalPrefabInstance components
	private bool validatePrefab(GameObject prefab)
	{
		// Returns false without logging; the caller logs the missing prefab.
		if(prefab == null)
		{
			return false;
		}

        if (prefab.GetComponent<AssemblyInstance>() == null)
        {
            DMDebug.LogError("Prefab {0} is missing AssemblyInstance", prefab.name);
            return false;
        }

		HierarchicalPrefabInstance hpi = prefab.GetComponent<HierarchicalPrefabInstance>();
		if (hpi == null)
		{
			DMDebug.LogError("Prefab {0} is missing HierarchicalPrefabInstance", prefab.name);
			return false;
		}

		// if it's not a compiled prefab, mark it disabled.. an assembly def that is missing
		// a compiled prefab should not be used.
		if (!hpi.CanBeInstantiatedAtRuntime || !hpi.IsCompiledPrefabValid)
		{
			// Validate can disable the definition as a side effect, and nothing here sets
			// IsDisabled back to false.
			IsDisabled = true;
			DMDebug.LogError("Prefab {0} is not compiled!", prefab.name);
			return false;
		}

		return true;
	}

	public void ForceLoadPrefabs()
	{
		// Reads the art prefab and each design prefab through their properties; only the last
		// value read reaches the null check.
		GameObject dummy = ArtPrefab;
		foreach (var v in Variants)
			dummy = v.DesPrefab;

		if ( dummy == null )
		{
		}
	}

	public override void OnImported()
	{
	}

	/// <summary>
	/// Starts from a copy of sharedTags, so the caller's list is left unchanged. Names are parsed
	/// case-insensitively and names that don't parse are dropped silently. Example: Tags "ammoA1,
	/// Vent" with two doors, one of them a vent, gives AmmoA1, Vent and Vent. Ammo is then added,
	/// and the result is sorted and de-duplicated to AmmoA1, Ammo and Vent in enum order.
	/// </summary>
	private static AssemblyTag[] getVariantTags(AssemblyDef.DesignVariant variant, List<AssemblyTag> sharedTags)
	{
		List<AssemblyTag> assemblyTags = new List<AssemblyTag>((IEnumerable<AssemblyTag>)sharedTags);

		if (variant.Tags != null)
		{
			string[] individualTags = variant.Tags.Split(new char[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (string tag in individualTags)
			{
				try
				{
					AssemblyTag assemblyTag = (AssemblyTag) Enum.Parse(typeof(AssemblyTag), tag, true);
					assemblyTags.Add(assemblyTag);
				}
				catch (Exception )
				{
				}
			}
		}

        // Vent tags come from door data only when the variant has more than one door.
        if (variant.DesMetadata != null && variant.DesMetadata.Doors != null && variant.DesMetadata.Doors.Length > 1)
        {
            foreach (AssemblyMetadata.Door door in variant.DesMetadata.Doors)
            {
                if (door.IsVent)
                {
                    assemblyTags.Add(AssemblyTag.Vent);
                }
            }
        }

		// special handling for AmmoA1, AmmoA2, etc - always add "Ammo" tag
		foreach (AssemblyTag tag in assemblyTags)
		{
			// The break is needed because adding to a List while a foreach is enumerating it makes
			// the next step throw. An existing Ammo tag also matches the prefix, and the duplicate
			// is removed later.
			if (tag.ToString().StartsWith(AssemblyTag.Ammo.ToString()))
			{
				assemblyTags.Add(AssemblyTag.Ammo);
				break;
			}
		}

		// Sorting by enum value gives a stable output order; the de-duplication below does not
		// depend on it.
		assemblyTags.Sort();

		List<AssemblyTag> uniqueTags = new List<AssemblyTag>();
		foreach (AssemblyTag tag in assemblyTags)
		{
			if (!uniqueTags.Contains(tag))
				uniqueTags.Add(tag);
		}

		return uniqueTags.ToArray();
	}
	
	/// <summary>
	/// Keeps the largest tag between DiffNone and DiffCustom3 inclusive, so the result depends on
	/// enum declaration order. It returns DiffNone when no tag is in that range.
	/// </summary>
	private static AssemblyTag getDifficultyFromTags(AssemblyTag[] tags)
	{
		AssemblyTag difficulty = AssemblyTag.DiffNone;
		foreach (AssemblyTag tag in tags)
		{
			if (tag >= difficulty && tag <= AssemblyTag.DiffCustom3)
				difficulty = tag;
		}
		return difficulty;
	}

	private static AssemblyMetadata getMetadataFromPrefab(GameObject assemblyPrefab)
	{
		// Returns the metadata held by the prefab's AssemblyInstance, or null if the prefab has no
		// such component.
		AssemblyInstance ai = assemblyPrefab.GetComponent<AssemblyInstance>();
		if(ai != null)
		{
			return ai.Assembly;
		}
		return null;
	}

	private static List<AssemblyTag> generateTagsFromAssetPath(string assetPath)
	{
		List<AssemblyTag> tags = new List<AssemblyTag>();
		return tags;
	}

	private static void generateTagsFromBounds(AssemblyMetadata metadata, List<AssemblyTag> tags)
	{
		if(metadata != null)
		{
			// Only the x size is used, floored. For example, 10.9 becomes 10 and adds W10m, while
			// 12 adds no tag.
			int x = Mathf.FloorToInt(metadata.LocalBounds.size.x);
			if(x == 10)
				tags.Add(AssemblyTag.W10m);
			else if(x == 15)
				tags.Add(AssemblyTag.W15m);
			else if(x == 20)
				tags.Add(AssemblyTag.W20m);
			else if(x == 30)
				tags.Add(AssemblyTag.W30m);
			else if(x == 40)
				tags.Add(AssemblyTag.W40m);
		}
	}

	/// <summary>
	/// Splits the name on underscores and parses each segment case-insensitively. Segments that
	/// start with a digit are skipped, and failed parses are ignored. For example, "Foo_W10m_3"
	/// adds W10m if it is a tag name, drops Foo if it isn't, and skips "3". Two underscores in a
	/// row give an empty segment, whose indexing throws and is caught.
	/// </summary>
	private static void addTagsFromFilename(string filename, List<AssemblyTag> tagList)
	{
		int firstChar = 0;
		while ( firstChar < filename.Length && firstChar != -1 )
		{
			int nextBreak = filename.IndexOf('_', firstChar);
			if ( nextBreak == -1 )
			{
				nextBreak = filename.Length;
			}

			try
			{
				string tagString = filename.Substring(firstChar, nextBreak - firstChar);
				if (!char.IsDigit(tagString[0]))
				{
					AssemblyTag tag = (AssemblyTag)Enum.Parse(typeof(AssemblyTag), tagString, true);
					tagList.Add(tag);
				}
			}
			catch (Exception )
			{
			}

			// Moves past the underscore. After the last segment this goes beyond Length, which
			// ends the loop.
			firstChar = nextBreak + 1;
		}
	}
}
