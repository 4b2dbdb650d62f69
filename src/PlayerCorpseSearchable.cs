using UnityEngine;

/// <summary>
/// When searched, retrieves a passport from the passports model and reports it to the events menu.
/// </summary>
public class PlayerCorpseSearchable : Searchable {

    /// <summary>
    /// The passport is retrieved even with no events menu; it is only reported when one exists and
    /// the passport is non-null.
    /// </summary>
    public override void SearchSuccess(GameObject character) {
        var passports = GameStateManager.passportsModel;
        PassportScore passport = passports.RetrievePassport();
        if(passport != null && EventsMenuController.Instance != null) {
            EventsMenuController.Instance.AddPassportRetrievedEvent(character, passport);
        }

        base.SearchSuccess(character);
    }

}
