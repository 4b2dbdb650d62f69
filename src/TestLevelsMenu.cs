/*
 * Builds a hierarchy of level-select menus with immediate-mode GUI: each menu lists buttons that
 * either load a scene or push a child menu, plus Back or Quit. The root menu publishes its fonts
 * and its ConfigData in the static GlobalConfig, which every menu's OnGUI uses for layout, while
 * non-root menus deactivate themselves at Start and are shown only through PushMenu. GetScenePaths
 * walks the same hierarchy to gather full scene asset paths.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// A simple test menu.
/// </summary>
[AddComponentMenu("Welvidex/Menus/Test Levels Menu")]
public class TestLevelsMenu : MonoBehaviour {
    #region Helper Classes
    [System.Serializable]
    public class TestLevelInfo {
        public string DisplayName;
        public string ScenePath;
        public GameObject SubMenu;
    }

    [System.Serializable]
    public class ConfigData {
        public Rect MenuRect = new Rect(40, 40, 400, 100);
        public float LineOffset = 40f;
        public float LineSpace = 5f;
        public float BorderSize = 10f;
        public string RootScenePath = "Project Assets/Scenes";
    }
    #endregion

    public TestLevelInfo[] LevelInfos;
    public ConfigData Config = new ConfigData();
    public Font DefaultFont;
    public Font SmallFont;
    public bool IsRootMenu = false;

    /// <summary>
    /// Shared layout taken from the root menu in Start; OnGUI reads it on every menu.
    /// </summary>
    public static ConfigData GlobalConfig;

    private TestLevelsMenu mParent;

    /// <summary>
    /// Deactivates this menu and activates the new menu.
    /// </summary>
    /// <param name="menuObj">Menu obj.</param>
    public void PushMenu(GameObject menuObj) {
        // Records this menu as the child's parent so the child's Back button can return here.
        TestLevelsMenu menu = (menuObj) ? menuObj.GetComponent<TestLevelsMenu>() : null;
        if (menu != null) {
            menu.mParent = this;
            menu.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Deactivates this menu and activates the parent menu.
    /// </summary>
    public void PopMenu() {
        if (mParent != null) {
            mParent.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Get the root menu in this scene.
    /// </summary>
    /// <returns>The root menu.</returns>
    public static TestLevelsMenu GetRootMenu() {
        TestLevelsMenu rootMenu = null;
        // Unity finds only active objects here, and non-root menus deactivate themselves in Start.
        object[] objList = FindObjectsOfType(typeof(TestLevelsMenu));
        foreach(object obj in objList) {
            TestLevelsMenu menu = (TestLevelsMenu)obj;
            if (menu.IsRootMenu) {
                // With duplicate roots the first found is kept and the rest are only logged.
                if (rootMenu == null) {
                    rootMenu = menu;
                } else {
                    Debug.LogError("TestLevelsMenu: Duplicate root menus: " + rootMenu.name + " and " + menu.name);
                }
            }
        }
        return rootMenu;
    }

    public List<string> GetScenePaths() {
        // Falls back to this menu's own Config before any root has started.
        ConfigData config = (GlobalConfig != null) ? GlobalConfig : Config;
        List<string> resultsCollection = new List<string>(5);

        foreach(TestLevelInfo info in LevelInfos) {
            if (info.ScenePath != string.Empty) {
                // Example: RootScenePath "Project Assets/Scenes" and ScenePath "Level1" give
                // "Project Assets/Scenes/Level1.unity".
                resultsCollection.Add(config.RootScenePath + "/" + info.ScenePath + ".unity");
            } else {
                // Entries without a scene path recurse into their sub menu's entries.
                TestLevelsMenu menu = (info.SubMenu) ? info.SubMenu.GetComponent<TestLevelsMenu>() : null;
                if (menu != null) {
                    resultsCollection.AddRange(menu.GetScenePaths());
                }
            }
        }

        return resultsCollection;
    }

    void Start() {
        if (IsRootMenu) {
            DMGui.DefaultFont = DefaultFont;
            DMGui.SmallFont = SmallFont;
            GlobalConfig = Config;
        } else {
            gameObject.SetActive(false);
        }

        DMGui.Init();
    }

    void Update() {
    }

    void OnGUI() {
        Rect lineRect = GlobalConfig.MenuRect;
        // Box holds one row per entry plus title and Back/Quit rows; with LineOffset 40 and 3
        // entries it is 40*5 = 200 high.
        lineRect.height = GlobalConfig.LineOffset * (LevelInfos.Length + 2);

        DMGui.Box(lineRect, "Main Menu");
        lineRect.x += GlobalConfig.BorderSize;
        lineRect.y += GlobalConfig.LineOffset;
        lineRect.width -= (GlobalConfig.BorderSize * 2);
        // Each button is one row minus LineSpace, so with the defaults it is 35 high with a 5 gap.
        lineRect.height = GlobalConfig.LineOffset - GlobalConfig.LineSpace;

        foreach(TestLevelInfo info in LevelInfos) {
            if (info.ScenePath != string.Empty) {
                if (DMGui.Button(lineRect, info.DisplayName)) {
                    if (LevelFlow.Instance != null) {
                        // Only the file name is used, so "Sub/Level1" loads the scene named
                        // "Level1".
                        LevelDef levelDef = LevelDef.GetFromSceneName(Path.GetFileNameWithoutExtension(info.ScenePath));
                        LevelFlow.Instance.LoadLevel(levelDef);
                    } else {
                        Application.LoadLevel(Path.GetFileNameWithoutExtension(info.ScenePath));
                    }
                }
            } else if (DMGui.Button(lineRect, info.DisplayName)) {
                PushMenu(info.SubMenu);
            }

            lineRect.y += GlobalConfig.LineOffset;
        }

        // Finish
        if (mParent != null) {
            if (DMGui.Button(lineRect, "Back")) {
                PopMenu();
            }
        } else {
            if (DMGui.Button(lineRect, "Quit")) {
                Application.Quit();
            }
        }
    }
}
