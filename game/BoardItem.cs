/*
 * Fills one leaderboard row from a UserEntry for a given board id: the score text, a rank badge,
 * the avatar and a highlight for the signed-in user. With isMax set, ranks 1 to 3 get medal
 * sprites picked by whether the board is "Total", and other ranks show their number on the default
 * badge. SetupMe fills the player's own row from a rank and a score. Both paths load the avatar in
 * a coroutine.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoardItem : MonoBehaviour
{
    public Image bg;
    public Image avatarImage;
    public Text nameText;
    public Text scoreText;
    public Image rankBg;
    public Text rankText;
    public string photoUrl;

    public void Setup(UserEntry entry, string boardID, bool isMax)
    {
        nameText.text = entry.name;
        // A missing score shows as 0, but ranks below must contain boardID because they have no
        // such fallback.
        if (entry.scores != null && entry.scores.ContainsKey(boardID))
        {
            scoreText.text = LocalizationManager.instance.GetLocalizedValue("SCORE_X").Replace("{0}", entry.scores[boardID].ToString());
        }
        else
        {
            scoreText.text = LocalizationManager.instance.GetLocalizedValue("SCORE_X").Replace("{0}", "0");
        }
        rankText.text = string.Empty;
        if (isMax)
        {
            if (entry.ranks[boardID] == 1)
            {
                rankBg.sprite = boardID == "Total" ? BoardManager.instance.total_rank1 : BoardManager.instance.song_rank1;
            }
            else if (entry.ranks[boardID] == 2)
            {
                rankBg.sprite = boardID == "Total" ? BoardManager.instance.total_rank2 : BoardManager.instance.song_rank2;
            }
            else if (entry.ranks[boardID] == 3)
            {
                rankBg.sprite = boardID == "Total" ? BoardManager.instance.total_rank3 : BoardManager.instance.song_rank3;
            }
            else
            {
                rankBg.sprite = BoardManager.instance.rankBgDefault;
                rankText.text = entry.ranks[boardID].ToString();
            }
        }
        else
        {
            rankBg.sprite = BoardManager.instance.rankBgDefault;
            rankText.text = entry.ranks[boardID].ToString();
        }

        if (entry.photoUrl != null)
        {
            StartCoroutine(UpdateProfilePhoto(entry.photoUrl));
        }
        else
        {
            avatarImage.sprite = BoardManager.instance.avatarDefault;
        }

        if (CoreUser.instance.user != null && entry.auId == CoreUser.instance.user.auId)
        {
            bg.sprite = BoardManager.instance.bgMe;
            nameText.color = UnityEngine.Color.white;
            scoreText.color = UnityEngine.Color.white;
        }
        else
        {
            bg.sprite = BoardManager.instance.bgDefault;
            // Other users' rows take the rank text colour for the name and the same colour at 70%
            // alpha for the score.
            nameText.color = this.rankText.color;
            var color = this.rankText.color;
            color.a = 0.7f;
            scoreText.color = color;
        }
    }
    public void SetupMe(long rank, int score, string url)
    {
        // A score of 0 or less counts as unranked, so both the score and the rank show "--".
        scoreText.text = LocalizationManager.instance.GetLocalizedValue("SCORE_X").Replace("{0}", score > 0 ? score.ToString() : "--");
        rankText.text = score > 0 ? rank.ToString() : "--";
        // A rank equal to the loaded maximum is shown with "+", such as "100+" when the maximum is
        // 100.
        if (score > 0 && rank == BoardManager.maximumRankLoaded)
        {
            rankText.text = BoardManager.maximumRankLoaded.ToString() + "+";
        }
        // A coroutine can run only on an active object, so an inactive row gets the default
        // avatar.
        if (url != null && base.gameObject.activeInHierarchy)
        {
            StartCoroutine(UpdateProfilePhoto(url));
        }
        else
        {
            avatarImage.sprite = BoardManager.instance.avatarDefault;
        }
    }
    IEnumerator UpdateProfilePhoto(string url)
    {
        using (WWW www = new WWW(url))
        {
            yield return www;
            try
            {
                // A failed download leaves the previous avatar in place.
                if (string.IsNullOrEmpty(www.error))
                {
                    // The sprite covers the whole texture, with its pivot at the centre.
                    this.avatarImage.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
                }
            }
            catch (Exception e) { }
        }
    }
}
