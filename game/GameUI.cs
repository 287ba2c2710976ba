/*
 * Moves the "bar" child up to y 240 when a banner ad is available and to y 200 when it isn't. It
 * then starts both hand particle effects 0.1 s after the object is enabled, and stops them on
 * disable. The analytics location reads prepare-game while the object is enabled and play-game
 * after it is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameUI : MonoBehaviour
{
    public HandEffect handEffect;
    void OnEnable()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.PREPARE_GAME, false);
        RectTransform rectTransform = transform.Find("bar").GetComponent<RectTransform>();
        if (AdsManager.instance.IsBannerAvaliable())
        {
            rectTransform.anchoredPosition = new Vector2(0, 240);
        }
        else
        {
            rectTransform.anchoredPosition = new Vector2(0, 200);
        }
        StartCoroutine(DelayPlay());
    }

    IEnumerator DelayPlay()
    {
        yield return new WaitForSeconds(0.1f);
        handEffect.left.Play();
        handEffect.right.Play();
    }
    void OnDisable()
    {
        handEffect.left.Stop();
        handEffect.right.Stop();
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.PLAY_GAME, false);
    }
}
