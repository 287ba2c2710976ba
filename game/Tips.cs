/*
 * Switches the tips popup between two title styles.
 */
using UnityEngine;

public class Tips : PopupUI {
    public static Tips instance;
    public GameObject title1;
    public GameObject title2;
    public GameObject closeBtn;

    void Awake()
    {
        instance = this;
    }

    public void SetStyle(int style)
    {
        // Style 1 shows the first title with a close button and logs the location; any other style
        // shows the second title with no close button.
        if (style == 1)
        {
            title1.SetActive(true);
            title2.SetActive(false);
            closeBtn.SetActive(true);
            AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.TIPS, true);
        }
        else
        {
            title1.SetActive(false);
            title2.SetActive(true);
            closeBtn.SetActive(false);
        }
    }
}
