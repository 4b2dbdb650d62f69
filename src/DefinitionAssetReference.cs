using System;

/// <summary>
/// Marks a definition field that refers to an asset (a clip, audio set or prefab) rather than to
/// another definition.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DefinitionAssetReference : Attribute
{
}
