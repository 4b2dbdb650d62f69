/*
 * Lists the languages the string table supports as a grid of pickable cells. Confirm switches the
 * string table to the selected language and closes the popup, and cancel only closes it.
 */
using UnityEngine;

public class LanguageDialog : DraggableGridMenuPanel
{
    public override GameObject GetGridCellPrefab()
    {
        return DMUIManager.LoadPrefab("Frontend/GridCells/LanguageGridCell");
    }

    public override void UpdateGrid(DMUIDraggableGrid grid)
    {
        base.UpdateGrid(grid);
        _languages = StringTable.Instance.GetSupportedLanguages();
    }

    public override int GetGridCellCount()
    {
        return _languages.Length;
    }

    public override void UpdateGridCell(DMUIGridCell cell)
    {
        base.UpdateGridCell(cell);
        SystemLanguage language = _languages[cell.order];
        // The label key comes from the enum name. SystemLanguage.French gives "LANGUAGE_" plus
        // ToUpperString of "French", and that key is then looked up as a localized string.
        string text = "LANGUAGE_" + DMUIElement.ToUpperString(language.ToString());
        cell.SetLabel("NameLabel", DMUIElement.GetUpperString(text));
    }

    private void OnConfirmPressed(GameObject button)
    {
        // selectedGridIndex indexes the same array the cells were built from, so each row maps
        // straight to its language.
        SystemLanguage l = _languages[selectedGridIndex];
        StringTable.Instance.Language = l;
        DMUIManager.instance.HidePopup();
    }

    private void OnCancelPressed(GameObject button)
    {
        DMUIManager.instance.HidePopup();
    }

    private SystemLanguage[] _languages;
}
