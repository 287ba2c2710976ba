/*
 * Registers itself as the static ui instance and in Awake instantiates the continue overlay prefab
 * chosen by Util.GetContinueUI under its own transform. As a GameController subscriber it hides
 * gameui on game start and shows it again on continue.
 */
using UnityEngine;

public class UIController : MonoBehaviour, GameSubscriber
{
    public static UIController ui;
    public GameObject gameui, gameover, continueui;
    public PauseUI pauseui;

    private void Awake()
    {
        ui = this;
        continueui = Instantiate(Util.GetContinueUI(), transform);
    }

    // Start is called before the first frame update
    void Start()
    {
        GameController.controller.addSubcriber(this);
    }

    public void gameOver()
    {
        
    }

    public void gameStart()
    {
        gameui.SetActive(false);
    }
    public void gameContinue()
    {
        gameui.SetActive(true);
    }

    public void offGame()
    {
        
    }

    public void onGame()
    {
        
    }


}
