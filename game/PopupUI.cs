/*
 * Animates a popup in each time it is enabled and out when closed, using one of two styles chosen
 * by animate. Any value other than the enum default or AUTO fades bg and toggles the child named
 * Window on or off. The default and AUTO instead slide Window, or the whole object if there is no
 * Window, between local y moveY and 0. Close plays a sound, records the location, then runs
 * HidePopup, which finishes by destroying or deactivating the object.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PopupUI : MonoBehaviour {
	public PopUpAnimate animate;
	public float animateTime = 0.3f;
	public Image bg;
	/// <summary>
	/// Local y offset that slide animations start from when showing and return to when hiding.
	/// </summary>
	private float moveY = 820;
	public bool destroyOnClose = false;

	/// <summary>
	/// OnEnable runs on every activation, so a popup deactivated by HidePopup replays its show
	/// animation when it is next enabled.
	/// </summary>
	void OnEnable () {
		StartCoroutine (ShowPopup ());
		if(animate == PopUpAnimate.AUTO){
			StartCoroutine (AutoClose ());
		}
	}

	IEnumerator ShowPopup(){
		Transform window = transform.Find ("Window");
		if (animate != default(PopUpAnimate) && animate != PopUpAnimate.AUTO) {
			// The window hidden by the last close shows again.
			if (window != null) {
				window.gameObject.SetActive (true);
			}
			if (bg != null) {
				bg.CrossFadeAlpha (1, animateTime, false);
			}

			yield return new WaitForSeconds (animateTime);
		} else if (window != null) {
			if (bg != null) {
				// Alpha is set to 0 first so the fade always rises from transparent, even if the
				// last close left bg at another alpha.
				bg.canvasRenderer.SetAlpha (0f);
				bg.CrossFadeAlpha (1, animateTime, false);
			}
			Vector3 v = window.transform.localPosition;
			v.y = moveY;
			window.transform.localPosition = v;
			iTween.MoveTo (window.gameObject, iTween.Hash ("y", 0,"time", animateTime, "delay", 0f, "easetype", "easeOutExpo", "islocal", true));
		} else {
			Vector3 v = gameObject.transform.localPosition;
			v.y = moveY;
			gameObject.transform.localPosition = v;
			iTween.MoveTo (gameObject, iTween.Hash ("y", 0, "time", animateTime, "delay", 0f, "easetype", "easeOutExpo", "islocal", true));
		}
		yield return null;
	}

	public void Close(){
		SoundManager.instance.PlayGameButton ();
		AnalyticHelper.instance.SetCurrentLocation (LOCATION_NAME.POPUP_CLOSE, true);
		StartCoroutine (HidePopup());
	}

	public IEnumerator AutoClose(){
		// AUTO popups close themselves 5 seconds after being enabled, going through Close and so
		// also playing the sound and recording the location.
		yield return new WaitForSeconds (5f);
		Close ();
	}

	public IEnumerator HidePopup(){
		Transform window = transform.Find ("Window");
		if (animate != default(PopUpAnimate) && animate != PopUpAnimate.AUTO) {
			if (window != null) {
				window.gameObject.SetActive (false);
			}
			if (bg != null) {
				bg.CrossFadeAlpha (0, animateTime, false);
			}
			yield return new WaitForSeconds (animateTime);
		} else {
			if (window != null) {
				if (bg != null) {
					bg.CrossFadeAlpha (0, animateTime, false);
				}
				iTween.MoveTo (window.gameObject, iTween.Hash ("y", moveY, "time", animateTime, "delay", 0f, "easetype", "easeInExpo", "islocal", true));
				yield return new WaitForSeconds (animateTime);
			} else {
				iTween.MoveTo (gameObject, iTween.Hash ("y", moveY, "time", animateTime, "delay", 0f, "easetype", "easeInExpo", "islocal", true));
				yield return new WaitForSeconds (animateTime);
			}
		}
		// This runs only after the animateTime wait, 0.3 seconds by default, so the hide animation
		// finishes before the object goes.
		if (destroyOnClose) {
			Destroy (gameObject);
		} else {
			gameObject.SetActive (false);
		}
	}
}
