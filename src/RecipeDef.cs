/*
 * A recipe is a list of rules, and each rule requires a set of AssemblyTag values. On import, each
 * rule's Tags string is split on commas and spaces and parsed case-insensitively into
 * RequiredTags. Validate then rejects a recipe that has no rules or that has a rule with an empty
 * tag list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class RecipeDef : Definition
{
	[Serializable]
	public class Rule
	{
		public string UnusedName;

		public string Tags;

		public AssemblyTag[] RequiredTags = new AssemblyTag[0];

		/// <summary>
		/// Scans RequiredTags linearly and returns true on the first match.
		/// </summary>
		public bool HasTag(AssemblyTag tag)
		{
			for (int i = 0; i < RequiredTags.Length; i++)
			{
				AssemblyTag assemblyTag = RequiredTags[i];
				if (assemblyTag == tag)
				{
					return true;
				}
			}
			return false;
		}

		public override string ToString()
		{
			return DMString.Join(RequiredTags, ", ");
		}
	}

	public RecipeDef.Rule[] Rules;

	public static RecipeDef Get(string id)
	{
		return DefinitionManager.Get<RecipeDef>(id);
	}

	/// <summary>
	/// Stops at the first failing check, so at most one error is logged per recipe.
	/// </summary>
	public override bool Validate()
	{
		if (Rules.Length == 0)
		{
			DMDebug.LogError("Recipe {0} has no rules!", new object[]
			{
				Identifier
			});
			return false;
		}
		RecipeDef.Rule[] rules = Rules;
		for (int i = 0; i < rules.Length; i++)
		{
			RecipeDef.Rule rule = rules[i];
			if (rule.RequiredTags.Length == 0)
			{
				DMDebug.LogError("Recipe {0}, rule {1} has no required tags!", new object[]
				{
					Identifier,
					rule.UnusedName
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Rebuilds RequiredTags for every rule from its Tags text, replacing any earlier array.
	/// </summary>
	public override void OnImported()
	{
		RecipeDef.Rule[] rules = Rules;
		for (int i = 0; i < rules.Length; i++)
		{
			RecipeDef.Rule rule = rules[i];
			List<AssemblyTag> list = new List<AssemblyTag>();
			// Because both separators are used with RemoveEmptyEntries, "A, B" and "A,B" each
			// yield two tokens.
			string[] array = rule.Tags.Split(new char[]
			{
				',',
				' '
			}, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < array.Length; j++)
			{
				string value = array[j];
				try
				{
					AssemblyTag item = (AssemblyTag)Enum.Parse(typeof(AssemblyTag), value, true);
					list.Add(item);
				}
				catch (Exception)
				{
					DMDebug.LogError("Unknown tag '{0}' in rule {1} of recipe {2}.", new object[]
					{
						value,
						rule.UnusedName,
						this.Identifier
					});
				}
			}
			rule.RequiredTags = list.ToArray();
		}
	}
}
