using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup offering to double the round's diamonds through a reward ad. Start hides the unlock ball
/// on the game-over screen and Update counts the diamond label up. Closing shows the ball again 0.1
/// s before animateTime ends.
/// </summary>
public class X2Diamond : PopupUI {
    public static X2Diamond instance;
    private GameObject ball;
    public Text diamondText;
    private float diamondUpdate = 0;
    void Start()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.X2Diamond, true);
        instance = this;
        ball = UIController.ui.gameover.GetComponent<GameCompletedUI>().unlockBall.transform.Find("Container/Ball").gameObject;
        diamondText.text = "+" + GameController.controller.diamond;
        ball.SetActive(false);
    }

    void Update()
    {
        if (diamondUpdate < GameController.controller.diamond)
        {
            // Adding deltaTime times the total each frame reaches the total in about one second,
            // for example 50 diamonds at 60 fps gains about 0.83 per frame.
            diamondUpdate += Time.deltaTime * GameController.controller.diamond;
            diamondText.text = "+" + Mathf.Round(diamondUpdate);
        }
        else
        {
            diamondText.text = "+" + GameController.controller.diamond;
        }
    }

    public void X2Diamond_Click()
    {
        SoundManager.instance.PlayGameButton();
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.X2DIAMOND, null, true);
    }

    public void X2DiamondFinish()
    {
        // The top bar is given the amount before doubling, which equals the bonus, and only then
        // is the controller's total doubled.
        TopBar.instance.UpdateDiamond(GameController.controller.diamond, Income_Type.VIDEO_X2); 
        GameController.controller.diamond *= 2;
        Close();
    }

    /// <summary>
    /// This method hides PopupUI.Close, so only calls made through an X2Diamond reference start
    /// ShowBall.
    /// </summary>
    public void Close()
    {
        StartCoroutine(ShowBall());
        base.Close();
    }

    IEnumerator ShowBall()
    {
        yield return new WaitForSeconds(animateTime - 0.1f);
        ball.SetActive(true);
    }
}
