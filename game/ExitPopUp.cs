/*
 * Records the exit popup as the current analytics location on wake, exposes it statically, and
 * quits the application on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitPopUp : PopupUI {
    public static ExitPopUp instance;

    void Awake()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.EXIT_POPUP, true);
        instance = this;
    }

    public void QuitApplication()
    {
        Application.Quit();
    }
}
