/*
 * Loads definition tables into per-type dictionaries keyed by trimmed identifier, then checks
 * through reflection that string fields marked DefinitionReference name identifiers that exist.
 * Awake rebuilds every collection from the serialized DefinitionTables array and validates each
 * loaded definition type; AddTable and RemoveTable change the same collections at runtime. A
 * definition whose type strictly derives from an entry in BaseClasses is also stored under every
 * ancestor up to that base, so a lookup by the base type finds it. The static accessors go through
 * Instance, which only SetInstance assigns, and the dictionaries exist only after Awake has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Primary interface for accessing game definition information.
/// </summary>
[AddComponentMenu("Welvidex/Systems/Definitions/Definition Manager")]
public class DefinitionManager : MonoBehaviour, IDefinitionManager, IService {
    /// <summary>
    /// Starting capacity of each per-type identifier dictionary created in AddTableInternal.
    /// </summary>
    public const int InitialDictionarySize = 500;

    /// <summary>
    /// Serialized tables loaded in Awake. GetTables searches only this array, so tables added later
    /// through AddTable are not returned by it.
    /// </summary>
    public DefinitionTable[] DefinitionTables;

    /// <summary>
    /// The type defines the type of definition.  Any definition object should be derived from the
    /// base class Definition.
    /// </summary>
    private Dictionary<Type, Dictionary<string, Definition>> mDefinitions;
    /// <summary>
    /// Keyed by the table's own class, not its definition type; IsTableLoaded and
    /// RemoveTableInternal use it to know which table assets are loaded.
    /// </summary>
    private Dictionary<Type, List<DefinitionTable>> mTables;
    /// <summary>
    /// Identifiers per type in load order. An identifier rejected from mDefinitions as a duplicate
    /// is still appended here, so a list can hold the same identifier twice.
    /// </summary>
    private Dictionary<Type, List<string>> mDefinitionIdentifiers;
    /// <summary>
    /// Cache all the types of definition tables that are currently loaded.
    /// </summary>
    private List<Type> mTableTypes;

    /// <summary>
    /// The first entry the definition type strictly derives from decides how far up the hierarchy
    /// its definitions are registered. A table whose definition type is exactly one of these types
    /// matches none of them and is stored only under its own type.
    /// </summary>
    public static Type[] BaseClasses = new Type[] {typeof(InventoryItemDef), typeof(CharacterDef) };

    public bool IsPersistent {
        get { return true; }
    }
    /// <summary>
    /// Gates references whose CheckType is Import; see IsCheckReference.
    /// </summary>
    public bool IsImporting { get; set; }
    public static DefinitionManager Instance { get; protected set; }

    /// <summary>
    /// Set true only in Awake and lowered by any failed add or validation afterwards, so it stays
    /// false even if the faulty table is later removed.
    /// </summary>
    public bool AreDefinitionsValid { get; private set; }

    /// <summary>
    /// Filters by runtime type with as, so subclasses of T also match; returns an empty array when
    /// nothing matches.
    /// </summary>
    public T[] GetTables<T>() where T : DefinitionTable {
        List<T> tables = new List<T>();
        foreach (DefinitionTable table in DefinitionTables) {
            T t = table as T;
            if (t != null) {
                tables.Add(t);
            }
        }
        return tables.ToArray();
    }

    /// <summary>
    /// Returns null for an unknown type, a null id or an id not stored under that type. Needs Awake
    /// to have built mDefinitions.
    /// </summary>
    public Definition GetImpl(Type type, string id) {
        Dictionary<string, Definition> def = null;
        if (mDefinitions.ContainsKey(type)) {
            def = mDefinitions[type];
        }
        if (id != null && def != null && def.ContainsKey(id)) {
            return def[id];
        }
        return null;
    }

	public static Definition Get(Type type, string id) {
		return Instance.GetImpl(type, id);
	}

    /// <summary>
    /// The cast succeeds for any stored entry, since everything stored under typeof(DefType) is a
    /// DefType or a subclass; a missing entry casts to null.
    /// </summary>
    public static DefType Get<DefType>(string id) where DefType : Definition {
        return (DefType)Get(typeof(DefType), id);
    }

    /// <summary>
    /// Returns a fresh copy, so callers may modify the array; an unknown type gives an empty array
    /// rather than null.
    /// </summary>
    public Definition[] GetDefinitionsImpl(Type type) {
        if (mDefinitions.ContainsKey(type)) {
            ICollection<Definition> collection = mDefinitions[type].Values;
            Definition[] definitions = new Definition[collection.Count];
            collection.CopyTo(definitions, 0);
            return definitions;
        }
        return new Definition[0];
    }

	public static Definition[] GetDefinitions(Type type)	{
		return Instance.GetDefinitionsImpl(type);
	}

    /// <summary>
    /// The T[] is passed to CopyTo as a Definition[] through array covariance; each value stored
    /// under typeof(T) is a T, so no element store fails.
    /// </summary>
    public T[] GetDefinitionsImpl<T>() where T : Definition {
        Type type = typeof(T);
        T[] definitions;
        if (mDefinitions.ContainsKey(type)) {
            ICollection<Definition> collection = mDefinitions[type].Values;
            definitions = new T[collection.Count];
            collection.CopyTo(definitions, 0);
            return definitions;
        }
        return new T[0];
    }

    public static T[] GetDefinitions<T>() where T : Definition	{
        return Instance.GetDefinitionsImpl<T>();
    }

    /// <summary>
    /// Unlike GetDefinitionsImpl, an unknown type yields null rather than an empty array.
    /// </summary>
    public string[] GetIdentifiersImpl(Type type) {
        if (mDefinitionIdentifiers != null && mDefinitionIdentifiers.ContainsKey(type)) {
            return mDefinitionIdentifiers[type].ToArray();
        }
        return null;
    }

	public static string[] GetIdentifiers(Type type)	{
		return Instance.GetIdentifiersImpl(type);
	}

    /// <summary>
    /// Add an additional definition table.
    /// </summary>
    /// <returns> True on success, false if any errors were found. </returns>
    public bool AddTable(DefinitionTable table) {
        // Both steps run even if the first fails. Validation covers every definition stored under
        // the table's definition type, including ones from tables loaded earlier.
        bool hasError = false;

        if (!AddTableInternal(table)) {
            hasError = true;
        }

        if (!ValidateReferences(table.GetDefinitionType())) {
            hasError = true;
        }

        return !hasError;
    }

    /// <summary>
    /// Other types are not revalidated, so references into the removed identifiers go unreported
    /// until a later validation.
    /// </summary>
    public void RemoveTable(DefinitionTable table) {
        RemoveTableInternal(table);
    }

    /// <summary>
    /// Looks up the list for the table's class, then checks whether this exact table is in it.
    /// </summary>
    public bool IsTableLoaded(DefinitionTable table) {
        List<DefinitionTable> tables;
        if (table != null && mTables.TryGetValue(table.GetType(), out tables)) {
            return tables.Contains(table);
        }
        return false;
    }

    /// <summary>
    /// The static accessors depend on this call; Awake does not set Instance.
    /// </summary>
    public void SetInstance() {
        Instance = this;
    }

    /// <summary>
    /// Clear singleton properties
    /// </summary>
    public void ClearInstance() {
        Instance = null;
    }

    public void Awake() {
        // Reset before loading so that errors from PopulateDictionary and ValidateReferences can
        // lower it.
        AreDefinitionsValid = true;
        PopulateDictionary();
        // References are validated only after every serialized table is loaded, so cross-table
        // references resolve whatever the order of the array.
        foreach (Type type in mTableTypes) {
            ValidateReferences(type);
        }
    }

    /// <summary>
    /// Start runs after this object's Awake, so the dictionaries exist when Configuration adds its
    /// definitions.
    /// </summary>
    public void Start() {
        if (Configuration.Instance != null) {
            Configuration.Instance.AddDefinitions();
        }
    }

    public void OnDestroy() {
        // Only clears the singleton when it points at this object, so destroying another manager
        // leaves the active one registered.
        if (Instance == this) {
            Instance = null;
        }
    }

    /// <summary>
    /// Recreates all four collections, discarding earlier state. AddTableInternal's return value is
    /// ignored here because it lowers AreDefinitionsValid itself.
    /// </summary>
    private void PopulateDictionary() {
        mDefinitions = new Dictionary<Type, Dictionary<string, Definition>>();
        mDefinitionIdentifiers = new Dictionary<Type, List<string>>();
        mTables = new Dictionary<Type, List<DefinitionTable>>();
        mTableTypes = new List<Type>();
        if (DefinitionTables != null) {
            foreach (DefinitionTable table in DefinitionTables) {
                AddTableInternal(table);
            }
        }
    }

    /// <summary>
    /// Registers the table, then stores each definition under its own type and its ancestors up to
    /// the matching base class. For example, with X deriving from Y and Y from InventoryItemDef, an
    /// X definition is stored under X, Y and InventoryItemDef. Returns false if any definition
    /// fails Validate or has a duplicate identifier.
    /// </summary>
    private bool AddTableInternal(DefinitionTable table) {
        bool hasError = false;
        Type tableType = table.GetType();

        if (!mTables.ContainsKey(tableType)) {
            mTables[tableType] = new List<DefinitionTable>();
        }
        if (!mTables[tableType].Contains(table)) {
            mTables[tableType].Add(table);
        }
        // Awake validates each type recorded here.
        if (!mTableTypes.Contains(table.GetDefinitionType())) {
            mTableTypes.Add(table.GetDefinitionType());
        }

        List<Type> definitionTypes = new List<Type>();

        Type baseClass = null;
        foreach (Type type in BaseClasses) {
            if (table.GetDefinitionType().IsSubclassOf(type)) {
                baseClass = type;
                break;
            }
        }
        if (baseClass != null) {
            // Walks up BaseType from the definition type, inclusive of the base class, then stops.
            for (Type type = table.GetDefinitionType(); type != null; type = type.BaseType) {
                definitionTypes.Add(type);
                if (type == baseClass) {
                    break;
                }
            }
        } else {
            definitionTypes.Add(table.GetDefinitionType());
        }

        foreach (Type type in definitionTypes) {
            if (!mDefinitions.ContainsKey(type)) {
                mDefinitions[type] = new Dictionary<string, Definition>(InitialDictionarySize);
            }
        }

        List<string> newIdentifiers = new List<string>();
        foreach (Definition def in table) {
            // A definition that fails Validate is still registered; it only marks the load as
            // failed.
            if (!def.Validate()) {
                hasError = true;
            }

            // Identifiers are trimmed before use. Ones that DMString.IsSpecified rejects are
            // neither stored nor listed.
            string id = DMString.Trim(def.Identifier);
            if (DMString.IsSpecified(id)) {
                newIdentifiers.Add(id);
                foreach (Type type in definitionTypes) {
                    Dictionary<string, Definition> definitions = mDefinitions[type];
                    // The first definition stored under an identifier wins, whether it came from
                    // this table or an earlier one. Because the check is made per type, two
                    // subtypes sharing an identifier are each kept under their own type but clash
                    // under the shared base type.
                    if (!definitions.ContainsKey(id)) {
                        definitions[id] = def;
                    } else {
                        DMDebug.LogError("DefinitionManager: Duplicate Identifier {0} for Definition of type {1} stored under type {2}.",
                            def.Identifier, table.GetDefinitionType(), type);
                        hasError = true;
                    }
                }
            }
        }

        // Appends the table's identifiers to every type it was registered under, creating the list
        // on first use.
        foreach (Type type in definitionTypes) {
            List<string> identifiers = null;
            if (mDefinitionIdentifiers.ContainsKey(type)) {
                identifiers = mDefinitionIdentifiers[type];
            } else {
                identifiers = new List<string>();
            }
            identifiers.AddRange(newIdentifiers);
            mDefinitionIdentifiers[type] = identifiers;
        }

        if (hasError) {
            AreDefinitionsValid = false;
        }
        return !hasError;
    }

    /// <summary>
    /// Remove the specified table from the DefinitionManager dictionary.  
    /// Note that this does not PURGE any Definition assets that may have been instantiated
    /// with Resources.GetAssets.
    /// </summary>
    private void RemoveTableInternal(DefinitionTable table) {
        // Reverses AddTableInternal for the table's definitions.
        Type tableType = table.GetType();
        if (mTables.ContainsKey(tableType)) {
            int index = mTables[tableType].IndexOf(table);
            if (index >= 0) {
                mTables[tableType][index] = null;
                mTables[tableType].RemoveAt(index);
            }
        }
        // The definition type leaves mTableTypes only when no table of the same table class
        // remains loaded.
        if (mTableTypes.Contains(table.GetDefinitionType()) && mTables[tableType].Count == 0) {
            mTableTypes.Remove(table.GetDefinitionType());
        }

        List<Type> definitionTypes = new List<Type>();

        Type baseClass = null;
        foreach (Type type in BaseClasses) {
            if (table.GetDefinitionType().IsSubclassOf(type)) {
                baseClass = type;
                break;
            }
        }
        if (baseClass != null) {
            for (Type type = table.GetDefinitionType(); type != null; type = type.BaseType) {
                definitionTypes.Add(type);
                if (type == baseClass) {
                    break;
                }
            }
        } else {
            definitionTypes.Add(table.GetDefinitionType());
        }

        List<string> foundIdentifiers = new List<string>();
        // Entries are removed by identifier, whichever definition currently holds it, so an
        // identifier shared with a definition from another table is removed too.
        foreach (Definition def in table) {
            string id = DMString.Trim(def.Identifier);
            if (DMString.IsSpecified(id)) {
                foundIdentifiers.Add(id);
                foreach (Type type in definitionTypes) {
                    Dictionary<string, Definition> definitions = mDefinitions[type];
                    if (definitions.ContainsKey(id)) {
                        definitions[id] = null;
                        definitions.Remove(id);
                    }
                }
            }
        }

        foreach (Type type in definitionTypes) {
            if (mDefinitionIdentifiers.ContainsKey(type)) {
                foreach (string id in foundIdentifiers) {
                    // List.Remove drops only the first occurrence of each identifier.
                    mDefinitionIdentifiers[type].Remove(id);
                }
            }
        }
    }

    /// <summary>
    /// Needs an entry for this type in mDefinitions, which AddTableInternal creates. Every stored
    /// definition is checked and all errors are logged before returning.
    /// </summary>
    private bool ValidateReferences(Type type) {
        bool withoutErrors = true;
        Dictionary<string, Definition> definitions = mDefinitions[type];
        foreach (Definition def in definitions.Values) {
            if (!ValidateObjectReferences(type, def, def)) {
                withoutErrors = false;
            }
        }
        if (!withoutErrors) {
            AreDefinitionsValid = false;
        }
        return withoutErrors;
    }

    /// <summary>
    /// Walks the public fields of type on obj. String fields and string arrays marked
    /// DefinitionReference are looked up in mDefinitions[ReferenceType]. Serializable,
    /// non-primitive values and arrays of them are recursed into using their declared type. def is
    /// passed down only for error messages. A null obj returns true.
    /// </summary>
    private bool ValidateObjectReferences(Type type, Definition def, System.Object obj) {
        bool withoutErrors = true;
        FieldInfo[] fields = type.GetFields();
        if (obj != null) {
            foreach (FieldInfo info in fields) {
                if (info.FieldType.IsArray) {
                    if (info.GetValue(obj) != null) {
                        Type elementType = info.FieldType.GetElementType();
                        // Arrays of Serializable elements are checked element by element; a null
                        // element returns true from the recursive call.
                        if (!elementType.IsPrimitive && elementType != typeof(string) && elementType.IsDefined(typeof(SerializableAttribute), true)) {
                            IEnumerable objects = info.GetValue(obj) as IEnumerable;
                            foreach (System.Object childObject in objects) {
                                if (!ValidateObjectReferences(elementType, def, childObject)) { withoutErrors = false; }
                            }
                        } else if (info.IsDefined(typeof(DefinitionReference), true) && elementType == typeof(string)) {
                            //String array of references.
                            DefinitionReference reference = info.GetCustomAttributes(typeof(DefinitionReference), true)[0] as DefinitionReference;

                            if (IsCheckReference(reference)) {
                                // When no definitions of the referenced type are loaded, the field
                                // is reported as an error without looking at its values, even if
                                // the array is empty.
                                if (mDefinitions.ContainsKey(reference.ReferenceType)) {
                                    IEnumerable objects = info.GetValue(obj) as IEnumerable;
                                    foreach (string str in objects) {
                                        // Entries that DMString.IsSpecified rejects are treated as
                                        // no reference.
                                        if (DMString.IsSpecified(str) && !mDefinitions[reference.ReferenceType].ContainsKey(str)) {
                                            DMDebug.LogError("DefinitionManager: Missing reference {0} of type {1} in field {2} of definition {3} of type {4}.",
                                                str, reference.ReferenceType, info.Name, def.Identifier, type);
                                            withoutErrors = false;
                                        }
                                    }
                                } else {
                                    DMDebug.LogError("DefinitionManager: Manager does not contain any definitions of type {0} referred to by field {1} of type {2}.",
                                        reference.ReferenceType, info.Name, type);
                                    withoutErrors = false;
                                }
                            }
                        }
                    }
                } else {
                    if (info.IsDefined(typeof(DefinitionReference), true)) {
                        //Single string reference.
                        DefinitionReference reference = info.GetCustomAttributes(typeof(DefinitionReference), true)[0] as
                                DefinitionReference;
                        if (IsCheckReference(reference)) {
                            // Same rule as for arrays: a referenced type with no loaded
                            // definitions counts as an error on its own.
                            if (mDefinitions.ContainsKey(reference.ReferenceType)) {
                                string str = info.GetValue(obj) as string;
                                if (DMString.IsSpecified(str) && !mDefinitions[reference.ReferenceType].ContainsKey(str)) {
                                    DMDebug.LogError("DefinitionManager: Missing reference {0} of type {1} in field {2} of definition {3} of type {4}.",
                                        str, reference.ReferenceType, info.Name, def.Identifier, type);
                                    withoutErrors = false;
                                }
                            } else {
                                DMDebug.LogError("DefinitionManager: Manager does not contain any definitions of type {0} referred to by field {1} of type {2}.",
                                    reference.ReferenceType, info.Name, type);
                                withoutErrors = false;
                            }
                        }
                    } else if (!info.FieldType.IsPrimitive &&
                            info.FieldType != typeof(string) &&
                            !info.FieldType.IsEnum &&
                            info.FieldType.IsDefined(typeof(SerializableAttribute), false)) {
                        if (!ValidateObjectReferences(info.FieldType, def, info.GetValue(obj))) { withoutErrors = false; }
                    }
                }
            }
        }
        return withoutErrors;
    }

    private bool IsCheckReference(DefinitionReference refAttribute) {
        // && binds tighter than ||: Validate references are always checked, Import references only
        // while IsImporting is set, and any other CheckType never.
        bool doCheck = refAttribute.CheckType == DefinitionReference.CheckTypes.Validate ||
                       refAttribute.CheckType == DefinitionReference.CheckTypes.Import && IsImporting;
        return doCheck;
    }
}
