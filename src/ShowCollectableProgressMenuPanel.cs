/*
 * Shows a collectable set as a file image with cover pieces laid over it; the Cover object is a
 * hidden template cloned into a grid of pieces, one per pickup in the set, each showing its slice
 * of the cover texture. UpdateUI loads the file texture from resourceFolder by set identifier,
 * returns early when that path was the last one shown, and hides each piece whose pickup has been
 * found; a completed set drops the pieces and shows its name. Leaving the panel backwards unloads
 * the texture and forgets the path.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShowCollectableProgressMenuPanel : ShowCollectableMenuPanel
{
	//----------------------------------------------------------------------------------------------------------

	public GameObject					File;
	public GameObject					Cover;

	public string						resourceFolder;
	public string						westCoverPath;
	public string						eastCoverPath;
	
	private List<GameObject>			mCoverParts = new List<GameObject>();

	/// <summary>
	/// Together these cache the last loaded file texture so showing the same set again does not
	/// reload it; CleanupTexture releases it.
	/// </summary>
	private string						mLastTexturePath;
	private Texture2D					mLastTexture;

	//----------------------------------------------------------------------------------------------------------

	protected override void Awake()
	{
		base.Awake();
	
		Cover.SetActive(false);
	}

	//----------------------------------------------------------------------------------------------------------

	public override void		OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);

		// Only backward navigation releases the texture; clearing the path makes the next UpdateUI
		// reload instead of taking the early return.
		if (!forward)
		{
			CleanupTexture();
			mLastTexturePath = null;
		}
	}

	//----------------------------------------------------------------------------------------------------------

	public override void	UpdateUI()
	{
		string			fileName	= string.Empty;
		
		string			texturePath	= resourceFolder + "/" + fileModel.GetSetIdentifier(Type, collectableIndex);
		
		if (mLastTexturePath == texturePath)
		{
			return;
		}
		mLastTexturePath = texturePath;
		
		CleanupTexture();
		mLastTexture = Resources.Load(texturePath, typeof(Texture2D)) as Texture2D;
		File.renderer.material.mainTexture = mLastTexture;
		
		if (completed == true)
		{
			fileName = DMUIElement.GetUpperString(fileModel.GetSetName(Type, collectableIndex));

			ClearCoverParts();
		}
		else
		{
			fileName = GetUndiscoveredString();
			
			int	coverCount	= fileModel.GetSetTotal(Type, collectableIndex);
			InventoryItemDef.ItemRegion itemRegion = fileModel.GetSetItemRegion(Type, collectableIndex);

			// The cover texture depends on the set's item region: West uses westCoverPath, any
			// other region eastCoverPath.
			string coverPath = (itemRegion == InventoryItemDef.ItemRegion.West) ? westCoverPath : eastCoverPath;
			Texture2D coverTexture = Resources.Load(coverPath, typeof(Texture2D)) as Texture2D;
			Cover.renderer.material.mainTexture = coverTexture;

			// Pieces are rebuilt only when the count changes; otherwise the existing pieces are
			// reused and just toggled below.
			if (coverCount != mCoverParts.Count)
			{
				BuildCoverParts(coverCount);
			}
			
			for (int setIndex = 0; setIndex < coverCount; ++setIndex)
			{
				bool	found	= fileModel.IsPickupFound(Type, collectableIndex, setIndex);
				
				// A piece stays visible while its pickup is missing, so each found pickup uncovers
				// its part of the file.
				mCoverParts[ setIndex ].SetActive(!found);
			}
		}
		
		SetLabel("File Name", fileName);
	}

	private void	CleanupTexture()
	{
		if (mLastTexture != null)
		{
			File.renderer.material.mainTexture = null;
			Resources.UnloadAsset(mLastTexture);
			mLastTexture = null;
		}
	}

	private void	ClearCoverParts()
	{
		foreach (GameObject cover in mCoverParts)
		{
			Destroy(cover);
		}
		
		mCoverParts.Clear();
	}

	private void	BuildCoverParts(int	count)
	{
		ClearCoverParts();
		
		// Even counts above one use two rows and everything else one row: 6 gives 2 rows of 3, 5
		// gives 1 row of 5, 1 gives a single piece.
		int		rows		= (count > 1 && count % 2 == 0) ? 2 : 1;
		int   	cols		= count / rows;
		
		Vector3	scale		= new Vector3(Cover.transform.localScale.x / cols,
		                              	  Cover.transform.localScale.y / rows,
		                                  0);
		
		// Shifts back by half the grid's span so the pieces stay centred on the template; with 3
		// columns of width w/3 the pieces sit at -w/3, 0 and +w/3.
		Vector3	position	= Cover.transform.localPosition - 
						      new Vector3(scale.x * (cols - 1) * 0.5f,
			                              scale.y * (rows - 1) * 0.5f,
			                              0);
		
		for (int index = 0; index < count; ++index)
		{
			// index / cols is already integer division; with 3 columns, index 4 is row 1, column
			// 1.
			int		row			= Mathf.FloorToInt(index / cols);
			int		col			= index % cols;
			
			GameObject	cover	= Instantiate(Cover) as GameObject;
			cover.SetActive(true);
			cover.transform.parent			= Cover.transform.parent;
			cover.transform.localPosition	= position + new Vector3(col * scale.x, row * scale.y, 0);
			cover.transform.localScale		= scale;
			cover.transform.localRotation	= Quaternion.identity;
			
			QuadMesh	quad	= cover.GetComponent<QuadMesh>();
			// Maps each piece to its row band row/rows to (row+1)/rows and column band col/cols to
			// (col+1)/cols, so together the pieces rebuild the whole cover image.
			quad.SetUVs((row + 1) / (float)rows,
			            row / (float)rows,
			            col / (float)cols,
			            (col + 1) / (float)cols);
			
			mCoverParts.Add(cover);
		}
	}

	//----------------------------------------------------------------------------------------------------------
}
//==============================================================================================================
