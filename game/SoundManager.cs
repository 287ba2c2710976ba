using UnityEngine;

/// <summary>
/// Plays the UI and gameplay sound effects through AudioPlayer, which keeps them silent while
/// sound is switched off.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    const string BUTTON = "button";
    const string COINS = "coins";
    const string BUY = "buy";
    const string DIAMOND = "diamond";
    const string STAR = "star";
    const string CHECKPOINT = "checkpoint";
    const string IMPACT_EXTEND = "impact_extend";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Effects are loaded once from the app's assets; AudioPlayer ignores repeated names.
        foreach (string name in new string[] { BUTTON, COINS, BUY, DIAMOND, STAR, CHECKPOINT, IMPACT_EXTEND })
        {
            AudioPlayer.Load(name);
        }
        AudioPlayer.EndLoad();
    }

    // Channel 0 carries the UI clicks, 1 the currency sounds, 2 and 3 the gameplay sounds, so a
    // click never cuts a pickup.
    public void PlayGameButton()
    {
        AudioPlayer.Play(0, BUTTON);
    }

    public void PlayCoins()
    {
        AudioPlayer.Play(1, COINS);
    }

    public void PlayBuy()
    {
        AudioPlayer.Play(1, BUY);
    }

    public void PlayDiamond()
    {
        AudioPlayer.Play(2, DIAMOND);
    }

    public void PlayStar()
    {
        AudioPlayer.Play(3, STAR);
    }

    public void PlayCheckPoint()
    {
        AudioPlayer.Play(2, CHECKPOINT);
    }

    public void PlayImpactExtend()
    {
        AudioPlayer.Play(3, IMPACT_EXTEND);
    }
}
