/*
 * Credits popup that shows the app version. A tap above the bottom 5% of the screen closes it, and
 * taps inside that strip go to VersionClick, which can open the DevInfo popup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Credit : PopupUI
{
    public static Credit instance = null;
    public Text versionText;
    private static int versionClick = 0;

    private void Start()
    {
        instance = this;
        versionText.text = "V" + Application.version;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.CREDIT);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // mousePosition.y is measured from the bottom, so only taps in the lowest 5% count as
            // version taps.
            if (Input.mousePosition.y > Screen.height * 0.05f)
            {
                Close();
            }
            else
            {
                VersionClick();
            }
        }
    }

    public void VersionClick()
    {
        // versionClick is static, so the count survives reopening; a non-admin reaches DevInfo on
        // the 22nd tap, after 21 counted ones.
        if (versionClick <= 20 && !Configuration.isAdmin())
        {
            versionClick++;
            return;
        }
        else if (DevInfo.instance == null)
        {
            AnalyticHelper.FireString("IsAdmin");
            PlayerPrefs.SetInt("IsAdmin", 1);
            Close();
            GameObject objDev = Util.ShowPopUp("DevInfo");
            DevInfo.instance = objDev.GetComponent<DevInfo>();
        }

    }
}
