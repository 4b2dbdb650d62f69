/*
 * Holds the agency bank's money total and collected files, and Reset empties both while ignoring
 * its defaults.
 */
using UnityEngine;
using System.Collections.Generic;

public class AgencyBankPersistence : Persistence
{
	public int Money = 0;
	public List<CollectableFileDef> CollectableFileItems = new List<CollectableFileDef>();
	
	public override void Reset (PersistenceDefaults defaults)
	{
		Money = 0;
		CollectableFileItems = new List<CollectableFileDef>();
	}
}
