using UnityEngine;

public partial class AdsManager
{
    /// <summary>
    /// Shows a rewarded video for reward. When none is ready and wait is set, the overlay shows
    /// and WatingRewardedVideo tries once more.
    /// </summary>
    public void ShowRewardAds(VIDEOREWARD reward, Transform source = null, bool wait = false)
    {
        rewardType = reward;
        this.source = source;
        rewardCompleteStep = 0;
        AnalyticHelper.Rad(Click_Impression.request, rewardType);
        if (adn.isAdVideoAvailable())
        {
            ToggleGameActivities(true);
            AnalyticHelper.Rad(Click_Impression.impression, rewardType);
            adn.showAdVideo(GetPlacement());
        }
        else
        {
            adn.cacheAdVideo();
            if (wait)
            {
                SceneFader.instance.ShowOverlay();
                StartCoroutine(WatingRewardedVideo());
            }
        }
    }
}
