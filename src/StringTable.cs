/*
 * Loads the baked strings asset for the active language into a hash-keyed dictionary and serves
 * lookups by identifier, with optional {{key}} replacement or string.Format arguments. Identifiers
 * are hashed with GetStringHash. Lookup checks a per-build-target table first, then a
 * per-gameplay-platform table, then the language table. The platform tables are filled from
 * PlatformStringDef lists whose fields name strings already loaded, so the language table must
 * load first. One persistent instance, set in Awake, backs the static accessors; setting Language
 * reloads everything and raises OnLanguageChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/String Table")]
public class StringTable : MonoBehaviour, IService, IStringTable
{
	[Serializable]
	public class Entry
	{
		public string Identifier;
		public string Text;
		
		public Entry()
		{
		}

		public Entry( string identifier, string text )
		{
			Identifier	=	identifier;
			Text		=	text;
		}
	}

	/// <summary>
	/// Baked strings use uint64 values for the key in the unity editor (stored as a byte[8] since Unity
	/// doesn't serialize the real c# uint64 value type).
	/// </summary>
	[Serializable]
	public class BakedEntry
	{
		public string Text;
		
		[SerializeField]
		byte[] mIdHash;

		public BakedEntry()
		{
		}

		public BakedEntry( string identifier, string text )
		{
			IdHash = StringTable.GetStringHash( identifier );
			Text   = text;
		}

		public BakedEntry( UInt64 idHash, string text )
		{
			IdHash = idHash;
			Text   = text;
		}

		/// <summary>
		/// Converts between the 64-bit hash and the stored bytes with BitConverter, which uses the
		/// machine's byte order.
		/// </summary>
		public UInt64 IdHash
		{
			get
			{
				return BitConverter.ToUInt64( mIdHash, 0 );
			}
			set
			{
				UInt64 identifier = value;
				this.mIdHash = BitConverter.GetBytes( identifier );
			}
		}
	}


	public StringTableBakedAsset UnitTestStrings;
	
	public PlatformStringDefTable[] PlatformStrings;
	
	/// <summary>
	/// Language table keyed by identifier hash, emptied and refilled by LoadStringTables. While it
	/// is empty, GetEntryImpl treats the whole table as uninitialized.
	/// </summary>
	Dictionary<UInt64, BakedEntry> mEntryDict					= new Dictionary<UInt64, BakedEntry>();
	Configuration.GameplayPlatforms mCurrentGameplayPlatform;
	Configuration.BuildTargets mCurrentBuildTarget;
	/// <summary>
	/// Unknown means not yet resolved; the Language getter resolves it on first read.
	/// </summary>
	SystemLanguage mLanguage									= SystemLanguage.Unknown;
	SettingsStateModel _settings;
	/// <summary>
	/// Override tables per gameplay platform and per build target. LoadStringTables creates a new
	/// empty table for every enum value before platform strings are added.
	/// </summary>
	Dictionary<Configuration.GameplayPlatforms, Dictionary<UInt64, BakedEntry>> mGameplayPlatformTable	= new Dictionary<Configuration.GameplayPlatforms, Dictionary<UInt64, BakedEntry>>();
	Dictionary<Configuration.BuildTargets, Dictionary<UInt64, BakedEntry>> mBuildTargetTable	= new Dictionary<Configuration.BuildTargets, Dictionary<UInt64, BakedEntry>>();

	public StringTableLanguageChangeDelegate OnLanguageChanged
	{
		get;
		set;
	}

	public bool IsPersistent
	{
		get
		{
			return true;
		}
	}
	
	public bool IsLoaded
	{
		get;
		private set;
	}

	/// <summary>
	/// Returns the singleton instance of the class.
	/// </summary>
	public static StringTable Instance
	{
		get;
		protected set;
	}

	/// <summary>
	/// A null or empty identifier counts as valid and returns true without any lookup. Otherwise
	/// the lookup must find text; if it does not, a warning naming the owner's type and name is
	/// logged and false is returned.
	/// </summary>
	public static bool ValidateIdentifier( string identifier, UnityEngine.Object owner )
	{
		if( identifier == null || identifier == String.Empty )
		{
			identifier = "<null>";
		}
		else 
		{
		
			if( Instance == null )
			{
				NoInstanceError();
				return false;
			}
			
			if( Instance.GetEntryImpl( identifier ) == null )
			{
				string ownerType = owner.GetType().ToString();
				string ownerName = String.Empty;
				
				if( owner is MonoBehaviour )
				{
					ownerName = (owner as MonoBehaviour).name;
				}
				else if( owner is ScriptableObject )
				{
					ownerName = (owner as ScriptableObject).name;
				}
				
				DMDebug.LogWarning( string.Format( "{0}({1}): Missing string <{2}>", ownerType, ownerName, identifier ) );
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// Returns null when nothing matches. Because the build-target table is checked first, an iOS
	/// text wins over a Mobile text, which wins over the language text for the same hash.
	/// </summary>
	public string GetEntryImpl( string identifier )
	{
		string loadedString  = null;
		BakedEntry tableEntry = null;
		Dictionary<UInt64, BakedEntry> currentPlatformTable = null;
		UInt64 idHash = GetStringHash( identifier );

		if( mEntryDict.Count == 0 )
		{
			Debug.LogError( "StringTable was accessed without being initialized!" );
			return null;
		}

		if( mBuildTargetTable.TryGetValue( mCurrentBuildTarget, out currentPlatformTable ) && currentPlatformTable.TryGetValue( idHash, out tableEntry ) )
		{
			loadedString = tableEntry.Text;
		}
		
		if( loadedString == null && mGameplayPlatformTable.TryGetValue( mCurrentGameplayPlatform, out currentPlatformTable ) && currentPlatformTable.TryGetValue( idHash, out tableEntry ) )
		{
			loadedString = tableEntry.Text;
		}
		
		if( loadedString == null && mEntryDict.TryGetValue( idHash, out tableEntry ) )
		{
			loadedString = tableEntry.Text;
		}

		return loadedString;
	}

	public static string GetEntry( string identifier )
	{
		return GetEntry( identifier, null );
	}

	/// <summary>
	/// A missing identifier yields the placeholder &lt;identifier&gt; with a warning, and
	/// replacements then run on that placeholder. Each key K replaces every {{K}} in the text;
	/// values are cast to string, so a non-string value throws.
	/// </summary>
	public static string GetEntry( string identifier, Hashtable replacements )
	{
		if( Instance == null )
		{
			NoInstanceError();
			return null;
		}
		
		string parsedText = Instance.GetEntryImpl( identifier );
		
		if( parsedText == null )
		{
			DMDebug.LogWarning( "StringTable: Missing string: " + identifier );
			parsedText = string.Format( "<{0}>", identifier );
		}
		
		if( replacements != null ) 
		{
			foreach( string replacementKey in replacements.Keys )
			{
				parsedText = parsedText.Replace( "{{" + replacementKey + "}}", (string)replacements[ replacementKey ] );
			}
		}
		
		return parsedText;
	}
	
	/// <summary>
	/// Found text is used as a string.Format pattern, so its numbered slots must fit args or
	/// string.Format throws. A missing string returns &lt;identifier&gt; without formatting.
	/// </summary>
	public static string FormatEntry( string identifier, params object[] args )
	{
		if( Instance == null )
		{
			NoInstanceError();
			return null;
		}
		
		string parsedText = Instance.GetEntryImpl( identifier );
		
		if( parsedText != null )
		{
			parsedText = string.Format( parsedText, args );
		}
		else
		{
			DMDebug.LogWarning( "StringTable: Missing string: " + identifier );
			parsedText = string.Format( "<{0}>", identifier );
		}
		
		return parsedText;
	}
	
	/// <summary>
	/// With no instance this logs only the missing-string warning, not NoInstanceError. It returns
	/// the whole builder contents, including anything appended before this call.
	/// </summary>
	public static string AppendEntry( StringBuilder builder, string identifier, params object[] args )
	{
		string parsedText  = null;
		if( Instance != null )
		{
			parsedText = Instance.GetEntryImpl( identifier );
		}
		
		if( parsedText != null )
		{
			builder.AppendFormat( parsedText, args );
		}
		else
		{
			DMDebug.LogWarning( "StringTable: Missing string: " + identifier );
			builder.AppendFormat( "<{0}>", identifier );
		}
		
		return builder.ToString();
	}

	static void NoInstanceError()
	{
		DMDebug.LogError( "StringTable not initialized. Make sure your level contains a StringTable object and do not call StringTable methods from your Awake() methods" );
	}

	/// <summary>
	/// Keeps the first instance; later calls do nothing while one is set.
	/// </summary>
	public void SetInstance()
	{
		if( Instance == null )
		{
			Instance = this;
		}
	}
	
	/// <summary>
	/// Caches the settings model on first access during play. Outside play mode it stays null, so
	/// Language skips the saved setting.
	/// </summary>
	public SettingsStateModel settings
	{
		get
		{
			if( _settings == null && Application.isPlaying )
			{
				_settings = GameStateManager.settingsStateModel;
			}
			return _settings;
		}
	}
	
	static SystemLanguage[] mSupportedLanguages	=	
		new SystemLanguage[]
		{
			SystemLanguage.English,
			SystemLanguage.Japanese,
			SystemLanguage.French,
			SystemLanguage.Italian,
			SystemLanguage.German,
			SystemLanguage.Spanish,
			SystemLanguage.Portuguese
		};
	
	public SystemLanguage[] GetSupportedLanguages()
	{
		return mSupportedLanguages;
	}
	
	public bool IsLanguageSupported( SystemLanguage language )
	{
		return Array.IndexOf( mSupportedLanguages, language ) >= 0;
	}

	/// <summary>
	/// Falls back to English when the device language is not in the supported list.
	/// </summary>
	public static SystemLanguage getDeviceStartupLanguage()
	{
		SystemLanguage language = Application.systemLanguage;
		return Array.IndexOf( mSupportedLanguages, language ) >= 0 ? language : SystemLanguage.English;
	}

	/// <summary>
	/// First read resolves the language: the saved setting if supported, else the device language
	/// if supported, else Japanese, and writes a fallback back to settings. Setting a new supported
	/// value saves the settings and reloads the tables. Setting the current value reloads without
	/// saving. An unsupported value only logs a warning.
	/// </summary>
	public SystemLanguage Language
	{
		get 
		{
			if( mLanguage == SystemLanguage.Unknown )
			{
				if( settings != null )
				{
					mLanguage = settings.Language;
				}
				
				if( mLanguage == SystemLanguage.Unknown || !IsLanguageSupported( mLanguage ) )
				{
					mLanguage = Application.systemLanguage;
					if( !IsLanguageSupported( mLanguage ) )
					{
						mLanguage = SystemLanguage.Japanese;
					}
					
					if( settings != null )
					{
						settings.Language = mLanguage;
					}
				}
			}
			
			return mLanguage;
		}
		set
		{
			if( mLanguage != value )
			{
				if( IsLanguageSupported( value ) )
				{
					mLanguage = value;
					
					if( settings )
					{
						settings.Language = mLanguage;
						GameStateManager.Instance.Save();
					}
					
					LoadStringTables( mLanguage );
				}
				else
				{
					Debug.LogWarning( "Attempting to set language to non-supported value: " + value );
				}
			}
			else
			{
				LoadStringTables( mLanguage );
			}
		}
	}
	
	/// <summary>
	/// The resource name is the language name plus .strings, with regional variants: English
	/// becomes UKEnglish in the SCEE territory and Spanish becomes LatAmSpanish in SCEA. When
	/// UnitTestStrings is set it is returned instead, though the resource is still loaded.
	/// </summary>
	StringTableBakedAsset GetStringTableAsset(){
		if( Application.isPlaying )
		{
			Debug.Log( "Populating StringTable for language: " + Language );
		}

		string filename = string.Empty;
		
		ConfigurationTerritories currRegion =	ConfigurationTerritory.Territory;


		switch( Language )
		{
			case SystemLanguage.English:
			default:
				if( currRegion == ConfigurationTerritories.SCEE )
				{
					filename = "UKEnglish";
				}
				else
				{
					filename = "English";
				}
				break;
			case SystemLanguage.Japanese:
				filename = "Japanese";
				break;
			case SystemLanguage.French:
				filename = "French";
				break;
			case SystemLanguage.Italian:
				filename = "Italian";
				break;
			case SystemLanguage.German:
				filename = "German";
				break;
			case SystemLanguage.Spanish:
				if( currRegion == ConfigurationTerritories.SCEA )
				{
					filename = "LatAmSpanish";
				}
				else
				{
					filename = "Spanish";
				}
				break;
			case SystemLanguage.Portuguese:
				filename = "BrazilianPortuguese";
				break;
		}
		

		
		StringTableBakedAsset asset = Resources.Load<StringTableBakedAsset>( filename + ".strings" );
		if( asset == null ){
			Debug.LogWarning( "cant find strings asset for language: " + Language );
		}

		return UnitTestStrings != null ?  UnitTestStrings : asset;
	}

	/// <summary>
	/// Awake calls this with no argument, which sets mLanguage to Unknown so GetStringTableAsset
	/// re-resolves it through the Language getter.
	/// </summary>
	void LoadStringTables( SystemLanguage language = SystemLanguage.Unknown )
	{
		mLanguage						= language;
		mEntryDict.Clear();
		StringTableBakedAsset asset	= GetStringTableAsset();
		if( asset != null ){
			BakedEntry[] entries = asset.Entries;
			
			if( entries != null )
			{
				for( int i = 0; i < entries.Length; i++ )
				{
					BakedEntry entry = entries[ i ];
					
					// The first entry for a hash wins. Later ones, including different identifiers
					// whose hashes collide, are logged and skipped.
					if( !mEntryDict.ContainsKey( entry.IdHash ) )
					{
						mEntryDict.Add( entry.IdHash, entry );
					}
					else
					{
						DMDebug.LogError( "StringTable: Duplicate string id {0}: {1}", entry.IdHash, entry.Text );
					}
				}
			}
		}
		
		// New tables each load drop the previous language's overrides, so the Add calls in
		// AddPlatformStrings never meet old keys.
		Configuration.GameplayPlatforms[] gameplayPlatforms = (Configuration.GameplayPlatforms[])Enum.GetValues( typeof( Configuration.GameplayPlatforms ) );
		
		foreach( Configuration.GameplayPlatforms gameplayPlatform in gameplayPlatforms )
		{
			mGameplayPlatformTable[ gameplayPlatform ] = new Dictionary<UInt64, BakedEntry>();
		}

		Configuration.BuildTargets[] buildTargets = (Configuration.BuildTargets[])Enum.GetValues( typeof( Configuration.BuildTargets ) );
		
		foreach( Configuration.BuildTargets buildTarget in buildTargets )
		{
			mBuildTargetTable[ buildTarget ] = new Dictionary<UInt64, BakedEntry>();
		}
		
		// The current platform comes from the configuration's initial state. Without a
		// configuration it comes from the runtime platform, and anything other than Android or
		// IPhonePlayer is treated as Playstation and PS3.
		if( Configuration.Instance != null ) 
		{
			mCurrentGameplayPlatform = Configuration.Instance.InitialState.GameplayPlatform;
			mCurrentBuildTarget      = Configuration.Instance.InitialState.BuildTargetName;
		}
		else 
		{
			switch ( Application.platform )
			{
				default:
					mCurrentGameplayPlatform = Configuration.GameplayPlatforms.Playstation;
					mCurrentBuildTarget		 = Configuration.BuildTargets.PS3;
					break;
				case RuntimePlatform.Android :
					mCurrentGameplayPlatform = Configuration.GameplayPlatforms.Mobile;
					mCurrentBuildTarget		 = Configuration.BuildTargets.Android;
					break;
				case RuntimePlatform.IPhonePlayer :
					mCurrentGameplayPlatform = Configuration.GameplayPlatforms.Mobile;
					mCurrentBuildTarget		 = Configuration.BuildTargets.iOS;
					break;
			}
		}		
		

		
		// Platform strings are added only after the language table and current platform are set,
		// because AddPlatformStrings resolves each named string through GetEntryImpl.
		if( PlatformStrings != null )
		{
			foreach( PlatformStringDefTable def in PlatformStrings )
			{
				foreach( PlatformStringDef definition in def.Definitions)
				{
					AddPlatformStrings(definition);
				}
			}
		}
                
		IsLoaded = true;

		// Raised after each load with the resolved language.
		if( OnLanguageChanged != null )
		{
			OnLanguageChanged( Language );
		}
	}

	/// <summary>
	/// Multiply-add hash over the string's UTF-16 code units, wrapping modulo 2^64: each
	/// character's code is added and the sum is multiplied by the fixed constant. An empty string
	/// returns the seed unchanged. BakedEntry's identifier constructor uses this too, so baked keys
	/// match lookups.
	/// </summary>
	public static ulong GetStringHash( string text )
	{
		ulong hash		= 3074457345618258791u; 
		int   textLength = text.Length ;
		
		for( int i = 0; i < textLength; i++ )
		{
			hash += text[ i ];
			hash *= 3074457345618258799u;
		}
		
		return hash;
	}

	/// <summary>
	/// Reverses byte order: 0x0102030405060708 becomes 0x0807060504030201.
	/// </summary>
	public static UInt64 ReverseBytes( UInt64 value )
	{
		return ( value & 0x00000000000000FF ) <<  56 |
		       ( value & 0x000000000000FF00 ) <<  40 |
		       ( value & 0x0000000000FF0000 ) <<  24 |
		       ( value & 0x00000000FF000000 ) <<  8 |
		       ( value & 0x000000FF00000000 ) >> 8 |
		       ( value & 0x0000FF0000000000 ) >> 24 |
		       ( value & 0x00FF000000000000 ) >> 40 |
		       ( value & 0xFF00000000000000 ) >> 56;
	}

#region MonoBehaviour implementation
	/// <summary>
	/// This method is equal to the Unity method MonoBehaviour.Awake. It is only
	/// placed in public scope here to utilize predefined Singleton patterns in
	/// Welvidex prefabs.
	/// </summary>
	public void Awake()
	{
		// A second StringTable destroys its own GameObject and stops, leaving the existing
		// instance and its loaded tables in place.
		if( Instance != null && Instance != this )
		{
			if( Application.isPlaying )
			{
				Destroy( gameObject );
			}
			else
			{
				DestroyImmediate( gameObject );
			}
			return;
		}

		// Tables load before the instance is set. The parent is cleared because DontDestroyOnLoad
		// only works on a root object.
		LoadStringTables();
		SetInstance();

		transform.parent = null;
		DontDestroyOnLoad( gameObject );
	}

	/// <summary>
	/// This method is equal to the Unity method MonoBehaviour.Start. It is only
	/// placed in public scope here to utilize predefined Singleton patterns in
	/// Welvidex prefabs.
	/// </summary>
	public void Start()
	{
	}

	/// <summary>
	/// This method is equal to the Unity method MonoBehaviour.OnDestroy. It is only
	/// placed in public scope here to utilize predefined Singleton patterns in
	/// Welvidex prefabs.
	/// </summary>
	public void OnDestroy()
	{
		// Clears the static only when this object holds it, so destroying a rejected duplicate
		// leaves the live instance set.
		if( Instance == this )
		{
			Instance = null;
		}
	}
#endregion

	/// <summary>
	/// Each PlatformStringDef field names another string. Its resolved text is stored under the
	/// definition's own identifier hash in the matching table, and only lookups that yield
	/// specified text are added. If the identifier already resolves, the definition is skipped with
	/// a duplicate error, so earlier definitions win.
	/// </summary>
	void AddPlatformStrings( PlatformStringDef definition )
	{
		if( GetEntryImpl( definition.Identifier ) == null)
		{
			UInt64 idHash = GetStringHash( definition.Identifier );
			string defaultString = GetEntryImpl( definition.DefaultString );
			string mobileString = GetEntryImpl( definition.MobileString );
			string playstationString = GetEntryImpl( definition.PlaystationString );
			string ps3String = GetEntryImpl( definition.PS3String );
			string psVitaString = GetEntryImpl( definition.PSVitaString );
			string iOSString = GetEntryImpl( definition.IOSString );
			string androidString = GetEntryImpl( definition.AndroidString );
            
			if( DMString.IsSpecified( defaultString ) )
			{
				mEntryDict.Add( idHash, new BakedEntry( idHash, defaultString ) );
			}
			
			if( DMString.IsSpecified( playstationString ) )
			{
				mGameplayPlatformTable[ Configuration.GameplayPlatforms.Playstation ].Add( idHash, new BakedEntry( idHash, playstationString ) );
			}
			
			if( DMString.IsSpecified( mobileString ) )
			{
				mGameplayPlatformTable[ Configuration.GameplayPlatforms.Mobile ].Add( idHash, new BakedEntry( idHash, mobileString ) );
			}
			
			if( DMString.IsSpecified( ps3String ) )
			{
				mBuildTargetTable[ Configuration.BuildTargets.PS3 ].Add( idHash, new BakedEntry( idHash, ps3String ) );
			}
			
			if( DMString.IsSpecified( psVitaString ) )
			{
				mBuildTargetTable[ Configuration.BuildTargets.PSVita ].Add( idHash, new BakedEntry( idHash, psVitaString ) );
			}
			
			if( DMString.IsSpecified( iOSString ) )
			{
				mBuildTargetTable[ Configuration.BuildTargets.iOS ].Add( idHash, new BakedEntry( idHash, iOSString ) );
			}
			
			if( DMString.IsSpecified( androidString ) )
			{
				mBuildTargetTable[ Configuration.BuildTargets.Android ].Add( idHash, new BakedEntry( idHash, androidString ) );
			}
		}
		else
		{
			DMDebug.LogError( "StringTable: Duplicate platform string identifier: '{0}'", definition.Identifier );
		}
	}
}
