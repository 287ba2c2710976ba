using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake records itself as instance, then hides and destroys its own object at once. Destroy takes
/// effect later in the frame, so the rest of Awake still runs, loading the "X_DIAMONDS" text and
/// blanking the label.
/// </summary>
public class VideoDiamondBtn : MonoBehaviour
{
    public Text diamondBonusText;
    public static VideoDiamondBtn instance;
    private string text;
    public enum Type
    {
        DEFAULT = 0,
        FreeVideo = 1
    };
    public Type type = Type.DEFAULT;
    void Awake()
    {
        instance = this;
        instance.gameObject.active = false;
        Destroy(instance.gameObject);


        text = LocalizationManager.instance.GetLocalizedValue("X_DIAMONDS");
        if (this.type == Type.DEFAULT)
        {
            diamondBonusText.text = "";
        }
        else
        {
            diamondBonusText.text = "";
        }
    }

    /// <summary>
    /// Counts the label from 'from' to 'to' over about one second, one update per frame. For 0 to
    /// 20, a frame at current 0.5 shows 10 as "+10" for DEFAULT, or as the localized text with "10"
    /// replaced. On the last frame current may pass 1, but Lerp clamps, so the final value is 'to'.
    /// </summary>
    IEnumerator UpdateText(int from, int to)
    {
        float current = 0;
        float time = 1;
        while (current < time)
        {
            current += Time.deltaTime;
            if(this.type == Type.DEFAULT)
            {
                this.diamondBonusText.text = "+" + (int)Mathf.Lerp(from, to, current / time);
            }
            else
            {
                this.diamondBonusText.text = text.Replace("10", "" + (int)Mathf.Lerp(from, to, current / time));
            }
            yield return null;
        }
    }
    public void IncreaseDiamondsVideoBonus()
    {
    }
    public void ShowAds_Click()
    {
    }
}
