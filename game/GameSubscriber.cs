/// <summary>
/// Hears the round's state changes, broadcast by GameController.callEvent.
/// </summary>
public interface GameSubscriber
{
    void gameOver();
    void gameStart();
    void gameContinue();
    void offGame();
    void onGame();
}
