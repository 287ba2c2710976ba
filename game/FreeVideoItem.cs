/*
 * One card in the free-rewards list: SONG, BALL and THEME cards unlock their item through a
 * rewarded ad, and the HOURLY card gives 5 diamonds on a timer. Button_Click logs analytics, then
 * either requests an ad or, if the card's "Play" child is active, uses the already unlocked item.
 * Completed turns on "Play", unlocks the item, and for songs and balls goes to gameplay. Update
 * drives the hourly card's countdown from a stored gift time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class FreeVideoItem : MonoBehaviour
{
	public Text title;
	public Text text;
	public Image bg;
	public Image ballPreview;
	public Color giftColorInactive;
	private Color giftColor;
	private Image giftImg;
	public FREEVIDEO_TYPE type = FREEVIDEO_TYPE.HOURLY;
	private string freeText = string.Empty;
	private string TIMEFORMAT = "{0:00} : {1:00}";
	private string idString;
	private int idInt;
	private int index;
	void Awake()
	{
		if (type == FREEVIDEO_TYPE.HOURLY)
		{
			// "10" in the localized text is swapped for "5" to match the 5 diamonds that
			// Button_Click grants.
			title.text = LocalizationManager.instance.GetLocalizedValue("X_DIAMONDS").Replace("10", "5");
			giftImg = transform.Find("Image").GetComponent<Image>();
			giftColor = giftImg.color;
		}
		freeText = LocalizationManager.instance.GetLocalizedValue("FREE");
	}
	void Update()
	{
		if (type == FREEVIDEO_TYPE.HOURLY)
		{
			DateTime giftTime = DateTime.Parse(Configuration.GetGiftTime("hourlygift_time"));
			double elapsed = (DateTime.Now - giftTime).TotalSeconds;
			// The cooldown is 30 minutes; after 600 seconds, 1200 remain and the card shows "20 :
			// 00".
			double secondsLeft = 30 * 60 - elapsed;
			if (secondsLeft > 0)
			{
				// Minutes and seconds are both truncated, so 1234.5 seconds shows "20 : 34".
				text.text = String.Format(TIMEFORMAT, (int)(secondsLeft / 60), (int)(secondsLeft % 60));
				giftImg.color = giftColorInactive;
			}
			else
			{
				text.text = freeText;
				giftImg.color = giftColor;
			}
		}
	}
	public void SetValues(FREEVIDEO_TYPE type, Sprite bg, string idString, int idInt, int index)
	{
		this.type = type;
		this.bg.sprite = bg;
		this.idString = idString;
		this.idInt = idInt;
		this.index = index;

		text.text = LocalizationManager.instance.GetLocalizedValue("WATCH_A_VIDEO");

		if (this.type == FREEVIDEO_TYPE.BALL)
		{
			title.text = "球" + idInt;
			ballPreview.gameObject.SetActive(true);
			// The preview takes the first child of the container's child at index idInt, so idInt
			// must be a valid child index.
			GameObject ball = HomeManager.instance.ballList.ballContainer.transform.GetChild(idInt).transform.GetChild(0).gameObject;
			ballPreview.sprite = ball.GetComponent<Image>().sprite;
		}
		else if (this.type == FREEVIDEO_TYPE.THEME)
		{
			title.text = LocalizationManager.instance.GetLocalizedValue("THEME2_NAME") + " " + LocalizationManager.instance.GetLocalizedValue("THEME");
		}
		else
		{
			title.text = RemoteFilesData.instance.songList[idString].name;
		}
	}
	public void Button_Click()
	{
		if(FreeVideo.instance!=null)
        {
			FreeVideo.instance.currentIndex = index;
		}
		SoundManager.instance.PlayGameButton();
		// An active "Play" child marks the item as already unlocked; Completed turns it on.
		bool isUnlocked = transform.Find("Play").gameObject.activeSelf;


		Dictionary<string, object> fireValue;
		// The analytics event depends on the showFreeGifts setting, and both events carry the card
		// type.
		if (Configuration.instance.showFreeGifts == Configuration.FreeGifts.SHOW)
		{
			FIRE_EVENT fireEvent = FIRE_EVENT.REWARD_ADS_REWARD_TO_USER;
			fireValue = new Dictionary<string, object>();
			fireValue.Add(AnalyticHelper.EVENT_PARAM.Type.ToString(), type.ToString());
			AnalyticHelper.FireEvent(fireEvent, fireValue);
		}
		else
		{
			FIRE_EVENT fireEvent = FIRE_EVENT.REWARD_ADS_SHOW_CLICK;
			fireValue = new Dictionary<string, object>();
			fireValue.Add(AnalyticHelper.EVENT_PARAM.Type.ToString(), type.ToString());
			AnalyticHelper.FireEvent(fireEvent, fireValue);
		}
		switch (type)
		{
			case FREEVIDEO_TYPE.SONG:
				if (!isUnlocked)
				{
					AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG);
				}
				else
				{
					Util.GoToGamePlay(idString);
					if (HomeManager.instance != null)
					{
						HomeManager.instance.groundMusic.StopMusic(false);
					}
				}
				break;
			case FREEVIDEO_TYPE.BALL:
				if (!isUnlocked)
				{
					AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKBALL);
				}
				else
				{
					CoreData.SetSelectedBall(idInt);
					Util.GoToGamePlay();
				}
				break;
			case FREEVIDEO_TYPE.THEME:
				if (!isUnlocked)
				{
					AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKTHEME);
				}
				else
				{
					CoreData.instance.SetSelectedTheme(idInt);
					Util.GoToGamePlay();
				}
				break;
			case FREEVIDEO_TYPE.HOURLY:
				// The gift is given only when the shake check passes, and storing the time
				// restarts Update's countdown.
				if (ItweenShakeEffect.isShake())
				{
					Configuration.SetGiftTime("hourlygift_time", DateTime.Now.ToString());
					TopBar.instance.UpdateDiamond(5, Income_Type.HOURLY_GIFT);
				}
				break;
			default:
				break;
		}
	}

	public void Completed()
	{
		switch (type)
		{
			case FREEVIDEO_TYPE.SONG:
				transform.Find("Play").gameObject.SetActive(true);
				// SongList is used to open the song when it exists; otherwise the song is stored
				// as open directly.
				if (SongList.instance != null)
				{
					SongList.instance.OpenSongByID(idString);
				}
				else
				{
					CoreData.instance.SetOpenSong(idString, (int) SONGTYPE.FREE, true);
				}
                Util.GoToGamePlay(idString);
                break;
			case FREEVIDEO_TYPE.BALL:
				transform.Find("Play").gameObject.SetActive(true);
				CoreData.SetOpenBall(idInt, (int)BALLTYPE.FREE, true);
				Util.GoToGamePlay();
				break;
			case FREEVIDEO_TYPE.THEME:
				transform.Find("Play").gameObject.SetActive(true);
				// Unlike songs and balls, a theme does not go to gameplay.
				CoreData.SetOpenTheme(idInt, true);
				break;
			default:
				break;
		}
	}
}
