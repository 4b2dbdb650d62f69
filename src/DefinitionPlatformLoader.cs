/*
 * Extends DefinitionLoader so that Init also adds the Android platform tables to
 * DefinitionManager.Instance, and Deinit removes them unless LoadPermanently is set. The other
 * platform properties always return null and discard assignments, so GetPlatformTables only ever
 * yields PlatformTablesAndroid.
 */
using UnityEngine;



public class DefinitionPlatformLoader : DefinitionLoader {
    public DefinitionTable[] PlatformTablesAndroid;
    public  override void Init() {
        if (!mInitialized) {
            base.Init();

            DefinitionTable[] platformTables = GetPlatformTables();

            if (DefinitionManager.Instance != null && platformTables != null) {
                foreach (DefinitionTable table in platformTables) {
                    // Tables already loaded are skipped so their definitions are not added a
                    // second time.
                    if (table != null && !DefinitionManager.Instance.IsTableLoaded(table)) {
                        DefinitionManager.Instance.AddTable(table);
                    }
                }
            }
        }
    }

    public DefinitionTable[] PlatformTablesVita
    {
        get { return null; }
        set { }
    }
    public DefinitionTable[] PlatformTablesPS3
    {
        get { return null; }
        set { }
    }
    public DefinitionTable[] PlatformTablesPS4
    {
        get { return null; }
        set { }
    }
    public DefinitionTable[] PlatformTablesIos
    {
        get { return null; }
        set { }
    }

public override void Deinit() {
        if (mInitialized) {
            base.Deinit();

            DefinitionTable[] platformTables = GetPlatformTables();

            // Removes every listed table, including one that was already loaded before Init
            // skipped it.
            if (!LoadPermanently && platformTables != null && DefinitionManager.Instance != null) {
                foreach (DefinitionTable table in platformTables) {
                    if (table != null) {
                        DefinitionManager.Instance.RemoveTable(table);
                    }
                }
            }
        }
    }

    private DefinitionTable[] GetPlatformTables() {
        DefinitionTable[] platformTables = PlatformTablesAndroid;

        return platformTables;
    }
}
