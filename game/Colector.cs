using UnityEngine;

/// <summary>
/// Rides behind the ball with the camera: tiles the ball has passed touch it and are laid out
/// again ahead, and a ball that has fallen below the tiles ends the round.
/// </summary>
public class Colector : MonoBehaviour
{
    /// <summary>
    /// How far below the tiles the ball may fall before the miss ends the round.
    /// </summary>
    public float fallDepth = 3f;

    void OnTriggerEnter(Collider col)
    {
        if (col.CompareTag("Block") && GameController.controller.game == GameStatus.LIVE)
        {
            Spawner.s.HitByColector(col.transform.parent.parent.gameObject.name);
        }
    }

    void Update()
    {
        if (GameController.controller.game == GameStatus.LIVE
            && Ball.b.transCache.position.y < Spawner.s.blockPosition.y - fallDepth)
        {
            GameController.controller.GameStop();
        }
    }
}
