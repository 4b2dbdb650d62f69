/*
 * Shows the player's collected launch-plan pieces as a list of documents, each with a row of
 * markers, plus a larger view of the selected document split into tiles that are shown locked or
 * unlocked. Awake finds the child objects and gives every tile one shared material, whose texture
 * is the selected document's image. Each tile shows its own fifth of that image. On show, the
 * panel reads each document's collected count, rebuilds the markers and selects the first
 * document. Up and down then move the selection and swap the shared texture, which is unloaded
 * when the panel is left backwards.
 */
using UnityEngine;

public class LaunchDataMenuPanel : FrontendPanel
{
    /// <summary>
    /// Holds the objects for one tile of the large view: its root, the quad that shows its slice of
    /// the image, and the two child roots toggled for the locked and unlocked states.
    /// </summary>
    private class LaunchDataPiece
    {
        public GameObject root;
        public QuadMesh quad;

        public GameObject lockedRoot;

        public GameObject unlockedRoot;
    }

    public GameObject launchDataPrefab;

    private LaunchDataPiece[] _pieces;

    private FrontendMenuItem[] _documents;

    /// <summary>
    /// Per-document count of pieces the player holds. OnPanelShown fills it, and SelectDocument
    /// reads it to decide how many tiles are unlocked.
    /// </summary>
    private int[] _collectedCounts;

    /// <summary>
    /// One material shared by every tile, so setting its main texture once changes all the tiles.
    /// </summary>
    private Material _material;

    private int _selectedDocument;

    /// <summary>
    /// Resource path of the loaded texture. UpdateTexture compares against it to skip a reload when
    /// the same document is selected again.
    /// </summary>
    private string _lastTexturePath;

    private Texture2D _lastTexture;

    public int GetSelectedDocument()
    {
        return _selectedDocument;
    }

    protected override void Awake()
    {
        base.Awake();
        _collectedCounts = new int[PlayerInventoryModel.LAUNCH_PLAN_DOCUMENTS];
        _documents = new FrontendMenuItem[PlayerInventoryModel.LAUNCH_PLAN_DOCUMENTS];
        for (int i = 0; i < PlayerInventoryModel.LAUNCH_PLAN_DOCUMENTS; i++)
        {
            // Children are found by 1-based names, so index 0 is "Document 1", index 1 is
            // "Document 2", and so on.
            _documents[i] = GetChild<FrontendMenuItem>("Document " + (i + 1));
        }
        _pieces = new LaunchDataPiece[PlayerInventoryModel.LAUNCH_PLAN_PIECES_PER_DOCUMENT];
        for (int j = 0; j < PlayerInventoryModel.LAUNCH_PLAN_PIECES_PER_DOCUMENT; j++)
        {
            LaunchDataPiece launchDataPiece = new LaunchDataPiece();
            _pieces[j] = launchDataPiece;
            launchDataPiece.root = GetChild("Data " + (j + 1));
            launchDataPiece.lockedRoot = DMGameObject.FindChildByName(launchDataPiece.root, "Locked");
            launchDataPiece.unlockedRoot = DMGameObject.FindChildByName(launchDataPiece.root, "Unlocked");
            launchDataPiece.quad = DMGameObject.FindChildComponentByName<QuadMesh>(launchDataPiece.root, "File");
            // The first tile's material becomes the shared one and every later tile is given it.
            // In Unity, reading renderer.material gives that renderer its own instance, so
            // assigning it onward is what makes all tiles use one material.
            if (_material == null)
            {
                _material = launchDataPiece.quad.renderer.material;
            }
            else
            {
                launchDataPiece.quad.renderer.material = _material;
            }
            // Tile j gets j/5 and (j+1)/5 as its last two UV arguments, for example 0.4 and 0.6
            // for tile 2, so each tile shows one fifth of the texture.
            launchDataPiece.quad.SetUVs(1f, 0f, j / 5f, (j + 1) / 5f);
        }
    }

    public override void ElementShowing()
    {
        // The frontend manager's entry sound is used only when no showAudio was assigned and the
        // manager is initialized, and it is set before the base call runs.
        if (showAudio == null && SingletonMonoBehaviour<FrontendManager>.initialized)
        {
            showAudio = SingletonMonoBehaviour<FrontendManager>.instance.audioSets.launchDataEntrySound;
        }
        base.ElementShowing();
    }

    public override void OnPanelShown(bool reset)
    {
        base.OnPanelShown(reset);
        for (int i = 0; i < PlayerInventoryModel.LAUNCH_PLAN_DOCUMENTS; i++)
        {
            _collectedCounts[i] = LevelFlow.Instance.GetPossessedLaunchPlanPieceCountForDocument(i);
            // Each document's marker row is rebuilt from its own collected count.
            UpdatePieces(_documents[i].gameObject, _collectedCounts[i]);
        }
        // Every show starts again at the first document.
        SelectDocument(0);
    }

    public override void OnPanelHidden(bool forward)
    {
        base.OnPanelHidden(forward);
        // Only a backward hide frees the texture. Clearing the path as well makes the next
        // UpdateTexture load the image again instead of treating it as already loaded.
        if (!forward)
        {
            UnloadTexture();
            _lastTexturePath = null;
        }
    }

    private void UpdatePieces(GameObject root, int collectedCount)
    {
        GameObject gameObject = DMGameObject.FindChildByName(root, "Pieces");
        // Nothing is drawn when the "Pieces" child is missing or inactive in the hierarchy.
        if (!(gameObject == null) && gameObject.activeInHierarchy)
        {
            // Old markers are removed first, so repeated shows do not stack duplicate markers.
            DMGameObject.RemoveAllChildren(gameObject);
            for (int i = 0; i < PlayerInventoryModel.LAUNCH_PLAN_PIECES_PER_DOCUMENT; i++)
            {
                GameObject marker = DMGameObject.Instantiate(gameObject, launchDataPrefab, true);
                // groupIndex is always 0 for i below 5, so x is i * 20, giving positions 0, 20, 40, 60
                // and 80.
                int groupIndex = Mathf.FloorToInt(i / 5f);
                marker.transform.localPosition = new Vector3(i * 20 + groupIndex * 20, 0f, 0f);
                UISprite markerSprite = marker.GetComponentInChildren<UISprite>();
                markerSprite.depth = 2;
                // The first collectedCount markers are white and the rest grey. With 3 collected,
                // markers 0 to 2 are white and markers 3 and 4 are grey.
                markerSprite.color = FrontendLayout.instance.GetColor((i < collectedCount) ? FrontendLayout.LayoutColor.WHITE : FrontendLayout.LayoutColor.GREY);
            }
        }
    }

    private void SelectDocument(int doc)
    {
        // Clamping means moving up from the first document or down from the last stays put rather
        // than wrapping. It also keeps any input inside the _documents array.
        _selectedDocument = Mathf.Clamp(doc, 0, PlayerInventoryModel.LAUNCH_PLAN_DOCUMENTS - 1);
        forceSelection = _documents[_selectedDocument].gameObject;
        UpdateTexture();
        for (int i = 0; i < PlayerInventoryModel.LAUNCH_PLAN_PIECES_PER_DOCUMENT; i++)
        {
            // Tiles use the same rule as the markers: a tile whose index is below the collected
            // count shows its unlocked root and hides its locked root.
            bool isUnlocked = i < _collectedCounts[_selectedDocument];
            _pieces[i].lockedRoot.SetActive(!isUnlocked);
            _pieces[i].unlockedRoot.SetActive(isUnlocked);
        }
    }

    public override bool OnVirtualKey(InputVirtualButtons key, InputButtonStates state)
    {
        if (state == InputButtonStates.Pressed)
        {
            switch (key)
            {
                case InputVirtualButtons.MenuUp:
                    DMUIManager.instance.Play(SingletonMonoBehaviour<FrontendManager>.instance.audioSets.defaultButtonSound, true);
                    // The move sound plays even at the first or last document, because the clamp
                    // is applied inside SelectDocument.
                    SelectDocument(_selectedDocument - 1);
                    return true;
                case InputVirtualButtons.MenuDown:
                    DMUIManager.instance.Play(SingletonMonoBehaviour<FrontendManager>.instance.audioSets.defaultButtonSound, true);
                    SelectDocument(_selectedDocument + 1);
                    return true;
            }
        }
        return base.OnVirtualKey(key, state);
    }

    private void UpdateTexture()
    {
        // Paths are 1-based, so document 0 loads "Launch Data/LaunchData_1".
        string text = "Launch Data/LaunchData_" + (_selectedDocument + 1);
        if (!(_lastTexturePath == text))
        {
            _lastTexturePath = text;
            // The previous image is unloaded before the next one loads, so only the selected
            // document's texture stays held.
            UnloadTexture();
            _lastTexture = (Resources.Load(text, typeof(Texture2D)) as Texture2D);
            _material.mainTexture = _lastTexture;
        }
    }

    private void UnloadTexture()
    {
        if (_lastTexture != null)
        {
            // The material's reference is cleared before Resources.UnloadAsset, so the material
            // never points at an unloaded texture.
            _material.mainTexture = null;
            Resources.UnloadAsset(_lastTexture);
            _lastTexture = null;
        }
    }

    private void OnDonePressed(GameObject button)
    {
        PushFrontendPanel("Frontend/MissionBriefingMenuPanel", FrontendPanelTransition.Right);
    }
}
