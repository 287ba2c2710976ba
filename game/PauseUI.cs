using UnityEngine;

/// <summary>
/// The pause screen: a tap resumes the round where GameController.Pause stopped it.
/// </summary>
public class PauseUI : MonoBehaviour
{
    public GameObject pauseTitle;

    public void Resume()
    {
        Time.timeScale = 1f;
        SuperpoweredSDK.instance.SetPosition(GameController.controller.pauseTime);
        SuperpoweredSDK.instance.SmoothPlay(0.5f);
        pauseTitle.SetActive(true);
        gameObject.SetActive(false);
    }
}
