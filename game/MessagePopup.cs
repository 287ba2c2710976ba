/*
 * Shows a single shared message popup whose close action depends on a code passed with the
 * message. Set fills the text, shows the popup and stores the code; Close acts on it, cancels an
 * open continue screen when no shop is open, and starts the HidePopup coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessagePopup : PopupUI {
    public Text message;
    int func = 0;
    public static MessagePopup instance;

    /// <summary>
    /// A second instance destroys itself, so the static instance stays the first one woken.
    /// </summary>
    void Awake() {
        if (instance == null) 
        {
            instance = this;
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    public void Set(string msg, int setFunc = 0) {
        message.text = msg;
        gameObject.SetActive(true);
        func = setFunc;
    }

    public void Close() {
        SoundManager.instance.PlayGameButton();
        // Code 1 returns home, going through Util.GoToHome when no home manager exists; code 2
        // shows the game-over screen; 0 or any other value only closes.
        if (func == 1)
        {
            if (HomeManager.instance == null)
            {
                Util.GoToHome();
            }
            else
            {
                HomeManager.instance.ShowHome();
            }
        }
        else if (func == 2)
        { //Abort gameplay
            UIController.ui.gameover.SetActive(true);
        }

        if (UIController.ui != null && UIController.ui.continueui.activeSelf && Shop.instance == null)
        {
            UIController.ui.continueui.GetComponent<ContinueUI>().Cancel();
        }
        StartCoroutine(HidePopup());

        //Content tool only, try to load data manually
        if (Configuration.instance.isContentTool && RemoteFilesData.instance.songList.Count == 0)
        {
            RemoteFilesData.instance.LoadSongWithContentTool();
        }
    }
}
