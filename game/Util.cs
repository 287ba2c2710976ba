/*
 * Static helpers shared by the home and gameplay scenes: scene navigation, popup creation under
 * whichever root canvas exists, Resources loading keyed by remote config, song and board id
 * conversions, and small string, file, texture and vector utilities. ShowPopUp is the common path
 * for the message, leaderboard and need-more popups, and it returns null when no canvas is found.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Firebase.Messaging;
using UnityEngine.Scripting;

public class Util : MonoBehaviour
{
	#region -------------- BASIC --------------
	public static void GoToGamePlay(string songID = null)
	{
		// A null or empty id falls back to the current song's path, which is also the key used for
		// its selected theme.
		if (string.IsNullOrEmpty(songID))
		{
			songID = CoreData.instance.GetCurrentSong().path;
		}

		string theme = "Theme" + CoreData.GetSelectedTheme(songID);

		// A selected theme of 4 gives the scene "Theme4"; a scene that can't be loaded from the
		// build falls back to "Theme0".
		if (!Application.CanStreamedLevelBeLoaded(theme))
		{
			theme = "Theme0";
		}
		SceneFader.instance.FadeTo(theme, songID);
	}
	public static void GoToHome()
	{
		if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NoelEvent))
		{
			SceneFader.instance.FadeTo("Home2");
		}
		else
		{
			SceneFader.instance.FadeTo("Home");
		}
	}

	/// <summary>
	/// Function for MessagePopup only, setFunc: 0 for GoToHome(), 1 for UIController.ui.TryAgain(), 2 for GamePlayUI.ui.openPauseUI()
	/// </summary>
	public static void ShowMessage(string msg, int setFunc = 0)
	{
		GameObject ui = ShowPopUp("MessagePopup");
		// ShowPopUp returns null when no root canvas is found, and then the message is dropped.
		if (ui != null)
		{
            MessagePopup messagePopup = ui.GetComponent<MessagePopup>();
            messagePopup.Set(msg, setFunc);
		}
	}

	//load Continue Panel from remote config
	public static GameObject GetContinueUI()
	{
		// The prefab name ends in the RebornUIStyle number, e.g. style 1 loads
		// "ContinueUI/ContinueUI1".
		return Resources.Load<GameObject>("ContinueUI/ContinueUI" + RemoteCfg.GetInt(RemoteCfg.Key.RebornUIStyle));
	}
	#endregion

	#region -------------- GAMEPLAY --------------

	/// <summary>
	/// Ids are zero-based while the resource names start at 1, so id 0 loads "BallMaterials/1".
	/// </summary>
	public static Material GetBallMaterial(int id)
	{
		// load and return material
		return Resources.Load<Material>("BallMaterials/" + (id + 1));
	}
	/// <summary>
	/// The end is exclusive and the array is sized for one excluded value inside [start, end); e.g.
	/// (0, 5, 2) builds {0, 1, 3, 4} and picks one uniformly.
	/// </summary>
	public static int RandomExclude(int start, int end, int exclude)
	{
		int[] arrayRandom = new int[end - start - 1];
		int currentNumber = 0;
		for (int i = start; i < end; i++)
		{
			if (i != exclude)
			{
				arrayRandom[currentNumber] = i;
				currentNumber++;
			}
		}
		return arrayRandom[UnityEngine.Random.Range(0, arrayRandom.Length)];
	}
	public static string SongToMidi(string path)
	{
		return path.Replace(".mp3", ".bin");
	}
	public static string SongToBoardId(string songId)
	{
		return songId.Replace(".mp3", string.Empty);
	}
	/// <summary>
	/// "Total" is passed through unchanged; any other id gets ".mp3" appended, undoing
	/// SongToBoardId.
	/// </summary>
	public static string BoardToSongId(string boardId)
	{
		if (boardId != "Total")
		{
			return boardId + ".mp3";
		}
		return boardId;
	}
	#endregion

	#region -------------- HELPER --------------

	public static string GetAppUrl()
	{
		string result = string.Empty;
		string format = "http://play.google.com/store/apps/details?id={0}";
		result = format.Replace("{0}", Application.identifier);
		return result;
	}

	public static Texture2D RoundTexture(Texture2D sourceTex)
	{
		int height = sourceTex.height;
		int width = sourceTex.width;

		// Integer division sets the center and radius, so a 64x64 texture gets radius 31 centered
		// at (31, 31), and pixel (0, 0), at squared distance 1922 > 961, becomes transparent.
		float radius = sourceTex.height / 2 - 1;
		float cx = sourceTex.width / 2 - 1;
		float cy = sourceTex.height / 2 - 1;
		Color[] sourceColors = sourceTex.GetPixels(0, 0, sourceTex.width, sourceTex.height);
		Texture2D resultTex = new Texture2D(width, height);

		for (int i = 0; i < height * width; i++)
		{
			// Row and column come from the flat index, matching the row-by-row order GetPixels
			// returned.
			int row = Mathf.FloorToInt(i / width);
			int col = Mathf.FloorToInt(i - row * width);
			if (radius * radius >= (col - cx) * (col - cx) + (row - cy) * (row - cy))
			{
				resultTex.SetPixel(col, row, sourceColors[i]);
			}
			else
			{
				resultTex.SetPixel(col, row, Color.clear);
			}
		}
		resultTex.Apply();

		return resultTex;
	}
	//lấy root canvas để show popup lên
	public static GameObject ShowPopUp(string name)
	{
		Transform rootCanvas = null;
		// The root is picked in order: HomeManager, then UIController, then an object named
		// "UICanvas".
		if (HomeManager.instance != null)
		{
			rootCanvas = HomeManager.instance.transform;
		}
		else if (UIController.ui != null)
		{
			rootCanvas = UIController.ui.transform;
		}
		else if (GameObject.Find("UICanvas") != null)
		{
			rootCanvas = GameObject.Find("UICanvas").transform;
		}
		if (rootCanvas != null)
		{
			GameObject prefab = Resources.Load<GameObject>("Prefabs/" + name);
			return Instantiate(prefab, rootCanvas);
		}
		return null;
	}

	/// <summary>
	/// Opens the board of boardID at most once, as the results screen's rank button does.
	/// </summary>
	public static void ShowLeaderBoard(string boardID, int myScore)
	{
		if (BoardManager.instance == null)
		{
			ShowPopUp("LeaderBoard").GetComponent<BoardManager>().SetupBoard(boardID, myScore);
		}
	}

	public static void RateUs()
	{
		SoundManager.instance.PlayGameButton();
		string url = GetAppUrl();
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
		PlayerPrefs.SetInt("RateLater", 99);
		AnalyticHelper.ButtonClick(FIRE_EVENT.Button_Rate_Us);
	}

	public static string GetAndroidExternalStoragePath()
	{
		return SuperpoweredSDK.instance.AndroidSdCardPath();
	}

	public static string Base64Encode(string plainText)
	{
		// UTF-8 round trip; Convert.FromBase64String throws FormatException on malformed input.
		var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		return System.Convert.ToBase64String(plainTextBytes);
	}
	public static string Base64Decode(string base64EncodedData)
	{
		var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
	}

	public static string FileNameToTitle(string name)
	{
		// "my-song_v2.mp3" becomes "my song v2"; titles over 22 characters are cut to 22 plus
		// "...", 25 in all.
		string title = name.Replace(".mp3", string.Empty)
			.Replace(".MP3", string.Empty)
			.Replace("-", " ")
			.Replace("_", " ")
			.Replace(",", " ");
		if (title.Length>22)
		{
			title = title.Remove(22) + "...";
		}
		return title;
	}

	public static string GetParentFolder(string folder)
	{
		DirectoryInfo folderInfo = new DirectoryInfo(folder);
		// A path at the root of its drive has no Parent, so null is returned.
		if (folderInfo != null && folderInfo.Parent != null)
		{
			return folderInfo.Parent.FullName;
		}
		return null;
	}
	public static bool CanReadDirectory(string path)
	{
		// Readability is probed by listing subdirectories; any exception there counts as
		// unreadable.
		if (Directory.Exists(path))
		{
			try
			{
				DirectoryInfo dir = new DirectoryInfo(path);
				DirectoryInfo[] info = dir.GetDirectories();
				return true;
			}
			catch
			{
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Vector3 is a struct, so these return a changed copy that the caller must assign back.
	/// </summary>
	public static Vector3 SetPositionY(Vector3 position, float y)
	{
		position.y = y;
		return position;
	}

	public static Vector3 SetPositionX(Vector3 position, float x)
	{
		position.x = x;
		return position;
	}

	public static Vector3 SetPositionZ(Vector3 position, float z)
	{
		position.z = z;
		return position;
	}

	public static Vector3 SetPositionXY(Vector3 position, float x, float y)
	{
		position.x = x;
		position.y = y;
		return position;
	}

	public static Vector3 SetPositionYZ(Vector3 position, float y, float z)
	{
		position.z = z;
		position.y = y;
		return position;
	}

	public static Vector3 SetPositionXZ(Vector3 position, float x, float z)
	{
		position.z = z;
		position.x = x;
		return position;
	}

	//with default banner position is bottom
	public static void UpdateBannerContent(Transform transform)
	{
		//check show banner & set scrollview content position
		RectTransform scrollViewRect = transform.Find("ScrollView").GetComponent<RectTransform>();
		if (AdsManager.instance.IsBannerAvaliable())
		{
			// Raises the scroll view's bottom edge by 80 units while a banner is available and
			// resets it to 0 otherwise, keeping the left offset.
			scrollViewRect.offsetMin = new Vector2(scrollViewRect.offsetMin.x, 80);
		}
		else
		{
			scrollViewRect.offsetMin = new Vector2(scrollViewRect.offsetMin.x, 0);
		}
	}
	public static void ShowNeedMore(int price, VIDEOREWARD rewardType, Transform extra = null)
	{
		// Integer math: price 50 with 30 owned needs 20, at most 33, so the NeedDiamonds popup
		// opens; with 10 owned the 40 needed opens the shop instead.
		int moreDiamond = price - CoreData.instance.GetDiamonds();
		if (moreDiamond <= price * 2 / 3)
		{
			GameObject ui = ShowPopUp("NeedDiamonds");
			ui.GetComponent<NeedDiamonds>().SetNeedMore(moreDiamond, rewardType, extra);
			AnalyticHelper.NeedMore("popup_video");
		}
		else
		{
			GameObject ui = ShowPopUp("Shop");
			ui.GetComponent<Shop>().SetNeedMore(moreDiamond);
			AnalyticHelper.NeedMore("popup_shop");
		}
	}

	public static string FirstCharToUpper(string input)
	{
		// Lowercases first, then title-cases every word in the current culture, so "hELLO world"
		// becomes "Hello World".
		return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(input.ToLower());
	}

	#endregion
}
