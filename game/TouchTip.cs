/*
 * Fades the tip's overlay, title and text in from invisible over 2 s each time it is enabled.
 * After 3 s it shows the game-over panel and destroys the tip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TouchTip : MonoBehaviour {
    public Image overlay;
    public Text title;
    public Text text;
    void OnEnable()
    {
        // Alpha is zeroed first so that CrossFadeAlpha starts from fully transparent.
        overlay.canvasRenderer.SetAlpha(0f);
        title.canvasRenderer.SetAlpha(0f);
        text.canvasRenderer.SetAlpha(0f);

        // With ignoreTimeScale false, the 2 s fade runs on scaled time.
        overlay.CrossFadeAlpha(1f, 2f, false);
        title.CrossFadeAlpha(1f, 2f, false);
        text.CrossFadeAlpha(1f, 2f, false);
        StartCoroutine(FadeCompleted());
    }
    IEnumerator FadeCompleted()
    {
        yield return new WaitForSeconds(3f);
		UIController.ui.gameover.SetActive(true);
		GameObject.Destroy(this.gameObject);
    }
}
