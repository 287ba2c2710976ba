using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lucky-spin wheel, spun after a lucky-spin video. LuckySpin_Item1..3 are diamond prizes,
/// LuckySpin_Item4 an optional fourth; with LuckySpin_DecreaseProbability each bigger prize is
/// half as likely as the one before.
/// </summary>
public class LuckySpin : PopupUI
{
    public static LuckySpin instance;
    public Text resultText;
    private int spinCount;

    void Awake()
    {
        instance = this;
    }

    public void Spin()
    {
        if (spinCount >= RemoteCfg.GetInt(RemoteCfg.Key.LuckySpin_MaxSpin))
        {
            return;
        }
        spinCount++;
        List<int> prizes = new List<int> {
            RemoteCfg.GetInt(RemoteCfg.Key.LuckySpin_Item1),
            RemoteCfg.GetInt(RemoteCfg.Key.LuckySpin_Item2),
            RemoteCfg.GetInt(RemoteCfg.Key.LuckySpin_Item3) };
        int item4;
        if (int.TryParse(RemoteCfg.GetString(RemoteCfg.Key.LuckySpin_Item4), out item4))
        {
            prizes.Add(item4);
        }
        int index = Random.Range(0, prizes.Count);
        if (RemoteCfg.GetBool(RemoteCfg.Key.LuckySpin_DecreaseProbability))
        {
            // Weights 8, 4, 2, 1: the first prize is the likeliest.
            int total = (1 << prizes.Count) - 1;
            int roll = Random.Range(0, total);
            index = 0;
            for (int weight = 1 << (prizes.Count - 1); roll >= weight; weight >>= 1)
            {
                roll -= weight;
                index++;
            }
        }
        resultText.text = "+" + prizes[index];
        TopBar.instance.UpdateDiamond(prizes[index], Income_Type.VIDEO);
    }
}
