using System;

/// <summary>
/// Marks a string (or string array) field of a definition as holding identifiers of
/// definitions of ReferenceType. DefinitionManager checks that each specified identifier exists.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DefinitionReference : Attribute
{
	/// <summary>
	/// When the reference is checked.
	/// </summary>
	public enum CheckTypes
	{
		/// <summary>Whenever the definitions are validated.</summary>
		Validate,
		/// <summary>Only while definitions are being imported.</summary>
		Import,
	}

	public Type ReferenceType { get; private set; }

	public CheckTypes CheckType { get; private set; }

	public DefinitionReference(Type referenceType)
	{
		ReferenceType = referenceType;
		CheckType = CheckTypes.Validate;
	}
}
