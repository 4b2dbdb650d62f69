// Stand-in for PlayMaker's action attributes and the UIHint enum (HutongGames.PlayMaker): editor hints kept as data.
using System;

namespace HutongGames.PlayMaker
{
	/// <summary>Editor hint: how a field is shown. Only the value the actions use.</summary>
	public enum UIHint
	{
		Variable
	}

	/// <summary>Help text for an action or one of its fields.</summary>
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}

	/// <summary>The group an action is listed under in the editor.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category)
		{
			Category = category;
		}

		public string Category { get; private set; }
	}

	/// <summary>The component the target object of a field should have.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute
	{
		public CheckForComponentAttribute(Type type)
		{
			Type = type;
		}

		public Type Type { get; private set; }
	}

	/// <summary>How the editor shows a field.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute
	{
		public UIHintAttribute(UIHint hint)
		{
			Hint = hint;
		}

		public UIHint Hint { get; private set; }
	}
}
