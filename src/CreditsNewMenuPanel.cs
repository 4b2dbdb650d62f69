/*
 * Plays scrolling credits built from a text asset. Showing the panel resets the line reader and
 * starts CR_ScrollCredits. Each frame, that coroutine moves every block up and reads more text
 * while the newest block's bottom edge is above y -1. It also destroys the oldest block once its
 * bottom passes y 1.5, and pops the panel when none remain. ReadNextLine turns a "#CMD LAYOUT"
 * line plus the text up to a "##" line into one positioned layout instance. "#CMD SPACE" lines and
 * blank lines only widen the gap before the next block. Color tags such as [Base1] in the text
 * become hex colors from FrontendLayout.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;


public class CreditsNewMenuPanel : FrontendPanel {

	
	/// <summary>
	/// Layouts are matched by prefab name against the layout value of a command line.
	/// </summary>
	public GameObject[] LayoutPrefabs;
	public GameObject CreditsRoot;
	public TextAsset creditsTxt;
	/// <summary>
	/// Upward speed in world units per second; holding MenuDown switches to 1.0.
	/// </summary>
	public float ScrollingSpeed = 0.3f;

	private bool SpeedUp = false;

	private struct Block
	{
		public GameObject obj;
		/// <summary>
		/// World-space height from the widget bounds, used to find each block's bottom edge.
		/// </summary>
		public float height;

		public Block(GameObject _obj, float _height)
		{
			obj = _obj;
			height = _height;
		}
	};
	private List<Block> MovingBlocks = new List<Block>();
	
	/// <summary>
	/// Set when the text runs out, which stops further block generation.
	/// </summary>
	private bool noMoreBlocks = false;
	/// <summary>
	/// Gap collected from SPACE commands and blank lines, always negative or zero; it is applied to
	/// the next block's position and then reset.
	/// </summary>
	private float yOffset = 0;
	private GameObject LastBlock = null;
	private float LastHeight = 0;
	
	private StringReader stringReader;
	private int lineIndex;
	
	protected override void Awake()
	{
		base.Awake();
		
		// Instantiate all the layout prefab saving the prefab
		foreach (GameObject layout in LayoutPrefabs)
		{
			// The copies are destroyed at once; later code uses only the prefab references in
			// LayoutPrefabs.
			Destroy(Instantiate(layout));
		}
	}
	
	protected override void Update()
	{
		base.Update();

		// Escape leaves the credits the same way the Done button does.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnDonePressed(null);
		}
	}
	
	public override void OnPanelShown(bool reset)
	{
		base.OnPanelShown(reset);

		CleanUp();

		lineIndex = 0;
		stringReader = new StringReader(creditsTxt.text);
		
		noMoreBlocks = false;
		// Stops any coroutine from an earlier showing, so two scroll loops never run at once.
		StopAllCoroutines();
		StartCoroutine("CR_ScrollCredits");
	}

	public override void OnPanelHidden(bool forward)
	{
		base.OnPanelHidden(forward);

		CleanUp();
		StopAllCoroutines();
	}
	
    private void OnDonePressed(GameObject button)
    {
		FrontendPanel.PopFrontendPanel();
    }

	public override bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
	{
		if (key == InputVirtualButtons.MenuDown)
		{
			if (state == InputButtonStates.Pressed)
			{
				SpeedUp = true;
			}
			else if (state == InputButtonStates.Released)
			{
				SpeedUp = false;
			}
		}

		return base.OnVirtualKey(key, state);
	}
	
	private void CleanUp()
	{
		for(int i=0; i < MovingBlocks.Count; i++)
		{
			Destroy(MovingBlocks[i].obj);
		}
		MovingBlocks.Clear();
	}
	
	private IEnumerator CR_ScrollCredits()
	{
		GenerateNextBlock();
		
		while(true)
		{
			for(int i=0; i < MovingBlocks.Count; i++)
			{
				// For example, at speed 0.3 and 60 fps, each block moves up 0.005 units per frame.
				MovingBlocks[i].obj.transform.Translate(0, (SpeedUp ? 1.0f : ScrollingSpeed) * Time.deltaTime, 0);
			}
			
			if(MovingBlocks.Count > 0)
			{
				// Keeps reading until the newest block's bottom edge reaches -1 or lower. For
				// example, a block at y -0.2 with height 0.5 has its bottom at -0.7, which is
				// above -1, so another block is generated.
				while(!noMoreBlocks && MovingBlocks[MovingBlocks.Count-1].obj.transform.position.y - MovingBlocks[MovingBlocks.Count-1].height > -1f)
				{
					GenerateNextBlock();
				}
				
				// Only the oldest block is checked, so at most one block is removed per frame.
				if(MovingBlocks[0].obj.transform.position.y - MovingBlocks[0].height > 1.5f)
				{
					Destroy(MovingBlocks[0].obj);
					MovingBlocks.RemoveAt(0);
					if(MovingBlocks.Count==0)
					{
						// The panel closes itself once the last block has scrolled off.
						OnDonePressed(null);
					}
				}
			}
			
			yield return null;
		}
	}
	
	private string GetNextLine()
	{
		// lineIndex counts the lines read so far and appears in error messages and block names.
		string line = stringReader.ReadLine();
		if (line == null)
			return null;
		lineIndex += 1;
		return line;
	}
	
	private string GetCmdData(string key, string[] data)
	{
		for (int i = 0; i < data.Length; i++)
		{
			// Each command token is "key:value", and only the text between the first and second
			// colon is returned; a missing key logs an error and returns null.
			string[] keyValue = data[i].Split(':');
			if (keyValue[0] == key)
			{
				return keyValue[1];
			}
		}
		
		Debug.LogError("[CREDITS] Couldn't find data for key: " + key);
		return null;
	}
	
	/// <summary>
	/// Repeats until ReadNextLine returns true, which happens when a LAYOUT block is built or the
	/// text ends; SPACE commands, blank lines and unterminated blocks return false, so reading
	/// continues.
	/// </summary>
	private void GenerateNextBlock()
	{
		while(!ReadNextLine());
	}
	
	private bool ReadNextLine()
	{
		string line = GetNextLine();
		
		if(line == null)
		{
			noMoreBlocks = true;
			return true;
		}
		
		if(line.StartsWith("#CMD"))
		{
			// Tokens are split on spaces, so a command value cannot contain a space; cmd[1] is the
			// command name.
			string[] cmd = line.Split(' ');
			switch(cmd[1])
			{
			case "LAYOUT":
				{
					string reading = GetCmdData("reading", cmd);
					string Layout = GetCmdData("layout", cmd);
					
					string[] Texts = null;
					
					// A non-blank line after a blank one goes to column 0 as a heading, and each
					// following line goes to column 1 with a newline added to column 0 to keep
					// rows aligned. For example, "Title", "Name1", "Name2" give Texts[0]
					// "Title\n\n" and Texts[1] "Name1\nName2\n".
					if(reading=="title-persons")
					{
						Texts = new string[2];
						bool WaitingText=true;
						//Inf loop protection
						int numIter = 0;
						
						while(true)
						{
							numIter++;
							
							string TXT = GetNextLine();
							
							if(TXT==null)
							{
								Debug.LogError("[CREDITS] Couldn't find ending ## tag in CMD block!\nThe Credits TXT file is wrongly formatted.");
								// Returning false makes GenerateNextBlock read again, and the next
								// read hits the end of the text and sets noMoreBlocks.
								return false;
							}
							
							// A "##" line ends the block, and the counter caps a block at 100000
							// lines.
							if(TXT.StartsWith ("##") || numIter > 100000)
								break;
							if(TXT==string.Empty)
							{
								//It's a space
								//If we were waiting for text to show up, now we skip the line
								WaitingText=true;
								//We still copy the empty lines
								Texts[0]+="\n";
								Texts[1]+="\n";
								
								//Special case needed for this kind of layout to ensure that the second column appears at least 1 line later.
								//This is a workaround due to the fact that the second layout has 3 actual texts (label names)
								if(Layout=="column-person-title-2")
								{
									Texts[0]+="\n";
									Texts[1]+="\n";
								}
							}
							else
							{
								if(WaitingText)
								{
									Texts[0]+=TXT;
									WaitingText=false;
								}
								else
								{						
									Texts[1]+=TXT+"\n";
									Texts[0]+="\n";
								}
							}
						}
					}
					else if(reading=="two-columns")
					{
						// Lines alternate between columns: the 1st, 3rd, 5th and so on go left,
						// and the 2nd, 4th and so on go right.
						Texts = new string[2];
						
						int numIter = 0;
						
						bool EvenLine = true;
						
						while(true)
						{
							numIter++;
							string TXT = GetNextLine();
							
							if(TXT==null)
							{
								Debug.LogError("[CREDITS] Couldn't find ending ## tag in CMD block!\nThe Credits TXT file is wrongly formatted.");
								return false;
							}
							
							if(TXT.StartsWith ("##") || numIter > 100000)
								break;
							
							if(EvenLine)
								Texts[0]+=TXT+"\n";
							else
								Texts[1]+=TXT+"\n";
							
							EvenLine = !EvenLine;
						}
					}
					else if(reading=="default")
					{
						Texts = new string[1];
						
						int numIter=0;
						while(true)
						{
							numIter++;
							string TXT = GetNextLine();
							
							if(TXT==null)
							{
								Debug.LogError("[CREDITS] Couldn't find ending ## tag in CMD block!\nThe Credits TXT file is wrongly formatted.");
								return false;
							}
							
							if(TXT.StartsWith ("##") || numIter > 100000)
								break;
							
							Texts[0]+=TXT+"\n";
						}
					}
					
					GameObject instanceObj = ProcessLayoutTXT(Texts, cmd);
					// The first block starts at y -1; each later one goes at the previous block's
					// y minus its height plus yOffset. For example, a previous y of -1, height 0.8
					// and yOffset -0.1 give -1.9.
					Vector3 newPos = new Vector3(0,-1,0);
					if(LastBlock != null)
						newPos  = new Vector3(0,LastBlock.transform.position.y-LastHeight+yOffset,0);
					
					instanceObj.transform.position = newPos;
					
					Bounds myBounds = NGUIMath.CalculateAbsoluteWidgetBounds(instanceObj.transform);
					// Extents are half sizes, so they are doubled to get the full height.
					float Height = myBounds.extents.y * 2;
					
					Block newBlock = new Block(instanceObj,Height);
					
					MovingBlocks.Add(newBlock);
					
					yOffset = 0;
					LastBlock = instanceObj;
					LastHeight = Height;
					
					return true;
				}
				
			case "SPACE":
				{
					float height = 0;
					
					string heightString = GetCmdData("height", cmd);
					
					// The height value is divided by 20, so "height:10" adds 0.5 units of gap; the
					// break then leads to returning false.
					height = float.Parse(heightString);
					height = height / 20;
					yOffset -= height;
					
					break;
				}
			}
		}else if(line==string.Empty || string.IsNullOrEmpty(line))
		{
			// Each blank line outside a block adds 0.1 units of gap.
			yOffset-=0.1f;
		}else {
			Debug.LogError("[CREDITS] Unrecognized line: " + line+"\n@ " + lineIndex.ToString());
		}
		return false;
	}
	
	private GameObject ProcessLayoutTXT(string[] texts, string[] data)
	{
		string Layout = GetCmdData("layout", data);
		string Name = GetCmdData("name", data);
		
		// Prefixed with the current line count, which makes each block's object name identify
		// where it was read.
		Name = lineIndex.ToString() + " - " + Name;
		
		if (Layout == null)
		{
			Debug.LogError("[CREDITS] Can't find layout type attribute");
			return null;
		}
		
		
		GameObject layoutObj = null;
		
		// Text layouts fill child labels named Text0, Text1 and so on; the logo layout takes no
		// text.
		switch (Layout)
		{
		case "column-text":
		case "column-text-header":
		case "column-text-text":
		case "column-text-text-text":
		case "column-person-title":
		case "column-person-title-2":
			{
				layoutObj = CreateTextLayout(Layout, Name, texts);
				break;
			}
		case "column-unity-logo":
			{
				layoutObj = CreateImageLayout(Layout, Name);
				break;
			}
		default:
			{
				Debug.LogError("[CREDITS] Unrecognized layout: '" + Layout+"'");
				break;
			}
		}
		
		return layoutObj;
	}
	
	private GameObject CreateTextLayout(string layoutPrefab, string name, string[] texts)
	{
		GameObject prefab = GetPrefabForLayout(layoutPrefab);
		GameObject layoutObj = NGUITools.AddChild(CreditsRoot, prefab);
		
		for(int i=0; i<texts.Length; i++)
		{
			SetLabelText(layoutObj, "Text" + i, texts[i]);
		}
		
		layoutObj.name = name;
		
		return layoutObj;
	}
	
	private GameObject CreateImageLayout(string layoutPrefab, string name)
	{
		GameObject prefab = GetPrefabForLayout(layoutPrefab);
		GameObject layoutObj = NGUITools.AddChild(CreditsRoot, prefab);
		layoutObj.name = name;
		
		return layoutObj;
	}
	
	private GameObject GetPrefabForLayout(string name)
	{
		for (int i = 0; i < LayoutPrefabs.Length; i++)
		{
			if (name == LayoutPrefabs[i].name)
			{
				return LayoutPrefabs[i];
			}
		}
		
		Debug.LogError("[CREDITS] Couldn't find Credits Layout Prefab for: " + name);
		
		return null;
	}
	
	private void SetLabelText(GameObject layoutObj, string labelName, string newText)
	{
		Transform textFound = layoutObj.transform.Find(labelName);
		UILabel label = textFound.GetComponent<UILabel>();
		// Trimming removes the leading and trailing newlines that the column padding adds.
		label.text = PostProcessRawText(newText.Trim());
	}

	private string PostProcessRawText(string text)
	{
		// Each tag becomes an NGUI color tag of the form [RRGGBB] taken from the current
		// FrontendLayout colors.
		text = text.Replace("[Base1]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base1)) + "]");
		text = text.Replace("[Base2]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base2)) + "]");
		text = text.Replace("[Base3]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Base3)) + "]");
		text = text.Replace("[Primary1]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary1)) + "]");
		text = text.Replace("[Primary2]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary2)) + "]");
		text = text.Replace("[Primary3]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary3)) + "]");
		text = text.Replace("[Primary4]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Primary4)) + "]");
		text = text.Replace("[East]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.East)) + "]");
		text = text.Replace("[West]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.West)) + "]");
		text = text.Replace("[Money]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Money)) + "]");
		text = text.Replace("[Score]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Score)) + "]");
		text = text.Replace("[Secondary1]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Secondary1)) + "]");
		text = text.Replace("[Secondary2]","[" + GetHexColor(FrontendLayout.instance.GetColor(FrontendLayout.LayoutColor.Secondary2)) + "]");

		return text;
	}
	
	private string GetHexColor(Color color)
	{
		string retVal = string.Empty;
		// Conversion to Color32 gives 0 to 255 bytes, and X2 writes two uppercase hex digits each
		// with alpha dropped; for example, pure red becomes "FF0000".
		Color32 c = color;
		
		retVal += c.r.ToString("X2");
		retVal += c.g.ToString("X2");
		retVal += c.b.ToString("X2");
		
		return retVal;
	}
}
