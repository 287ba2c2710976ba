/*
 * Shows the signed-in user's profile picture and total rank, and opens the leaderboard popup.
 * Start fills both from CoreUser when a user is already signed in. Otherwise SetProfilePhoto and
 * FriendLoadedTrigger are reached later through the static instance, as UserEntry's constructor
 * does for the photo.
 */
using Firebase;
using Firebase.Database;
using Firebase.Auth;
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

public class LeaderBoardUI : MonoBehaviour
{
    public static LeaderBoardUI instance;
    public Image profileImage;
    public Text profileText;
    void Awake()
    {
        instance = this;   
    }
    void Start()
    {
        if (CoreUser.instance.user != null)
        {
            SetProfilePhoto(CoreUser.instance.user.photoUrl);
            if(CoreUser.instance.loadedFriend){
                FriendLoadedTrigger();
            }
        }
        
    }
    public void FacebookLogin_Click()
    {
        SoundManager.instance.PlayGameButton();
        CoreUser.instance.FacebookLogin();

    }
    public void SetProfilePhoto(string url)
    {
        if (profileImage!=null)
        {
            // A null url just reveals the image with whatever sprite it already has.
            if (url == null)
            {
                profileImage.transform.gameObject.SetActive(true);
            }
            else
            {
                StartCoroutine(UpdateProfilePhoto(url));
            }
        }
    }
    public void FriendLoadedTrigger()
    {
        profileText.text = CoreUser.instance.user.GetMyRank("Total").ToString();
    }
    IEnumerator UpdateProfilePhoto(string url)
    {
        // The download yields across frames, so profileImage is checked again afterwards in case
        // the screen was destroyed meanwhile.
        using (WWW www = new WWW(url))
        {
            yield return www;
            if (www.error == null)
            {
                if (profileImage != null)
                {
                    Texture2D fbTex = new Texture2D(256, 256);
                    www.LoadImageIntoTexture(fbTex);
                    // The sprite covers the whole loaded texture with a centred pivot.
                    profileImage.sprite = Sprite.Create(fbTex, new Rect(0, 0, fbTex.width, fbTex.height), Vector2.one * 0.5f);
                    if (profileImage != null)
                    {
                        profileImage.transform.gameObject.SetActive(true);
                    }
                    profileImage.preserveAspect = true;
                }
            }
        }
    }
    //leader board
    public void ShowBoard(string boardID,int yourScore)
    {
        // Opens the popup only when no board is open, so repeated taps do not stack popups.
        if(BoardManager.instance == null)
        {
            GameObject go = Util.ShowPopUp("LeaderBoard");
            go.GetComponent<BoardManager>().SetupBoard(boardID,yourScore);
        }
    }
}
