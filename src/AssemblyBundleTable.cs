/*
 * ScriptableObject holding name and object arrays; AssemblyBundleLoader loads it from the shared
 * bundle as "table".
 */
using System;
using UnityEngine;

public class AssemblyBundleTable : ScriptableObject
{
	public String[] AssetNames;
	public UnityEngine.Object[] Assets;
}
