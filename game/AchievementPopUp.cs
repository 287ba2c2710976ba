/*
 * Shows the reward popup for one finished achievement. SetObj must run before Claim, because Claim
 * uses the stored object to mark it received, add its diamonds and close the popup. Awake
 * registers this popup as the static instance and reports the location to analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class AchievementPopUp : PopupUI
{
    public static AchievementPopUp instance;
    public Text diamondText;
    public Text achievementName;
    private AchievementObj obj;

    void Awake()
    {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.ACHIEVEMENT_POPUP, true);
    }

    public void SetObj(AchievementObj obj)
    {
        this.obj = obj;
        obj.UpdateDiamondFromRemote();


        diamondText.text = "+" + obj.diamond;
        achievementName.text = LocalizationManager.instance.GetLocalizedValue(obj.type.ToString());
        // SetObj also resets the global physics gravity.
        Physics.gravity = new Vector3(0, -9.8f, 0);

    }


    public void Claim()
    {
        SoundManager.instance.PlayCoins();
        obj.SetStatus(AchievementStatus.RECEIVED);
        TopBar.instance.UpdateDiamond(obj.diamond, Income_Type.ACHIEVEMENT);
        Close();
    }
}
