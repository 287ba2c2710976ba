/*
 * Offers a rewarded video when the player lacks diamonds. SetNeedMore fills the title with the
 * shortfall and stores the reward type and extra transform that Video_Click later hands to the ad
 * manager, so it must run first. Closing also cancels an open continue screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class NeedDiamonds : PopupUI {
    public static NeedDiamonds instance;
    public Text title;
    VIDEOREWARD rewardType;
    Transform extra;
    int moreDiamond;

    void Awake() {
        instance = this;
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.NEED_DIAMONDS, true);
    }

    public void SetNeedMore(int moreDiamond, VIDEOREWARD rewardType, Transform extra)
    {
        this.moreDiamond = moreDiamond;
        title.text = LocalizationManager.instance.GetLocalizedValue("NEED_MORE_DIAMONDS").Replace("{0}", moreDiamond.ToString());
        this.rewardType = rewardType;
        this.extra = extra;
    }

    public void Video_Click() {
        SoundManager.instance.PlayGameButton();
        AnalyticHelper.NeedMore("popup_video_watch");
        AdsManager.instance.ShowRewardAds(rewardType, extra, true);
    }

    public void CompleteReward()
    {
        if (TopBar.instance != null)
        {
            // Adding the negated balance empties it, e.g. 30 diamonds gives UpdateDiamond(-30), so
            // the top bar updates too; without a top bar the balance is set to 0 directly.
            TopBar.instance.UpdateDiamond(-CoreData.instance.GetDiamonds(), Income_Type.NONE);
        }
        else
        {
            CoreData.instance.SetDiamonds(0);
        }
        Close();
    }

    public void Close() {
        base.Close();
        if (UIController.ui != null && UIController.ui.continueui.gameObject.activeSelf)
        {
            UIController.ui.continueui.GetComponent<ContinueUI>().Cancel();
        }
    }
}
