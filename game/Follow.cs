using UnityEngine;

/// <summary>
/// The gameplay camera: keeps distance behind the ball and eases sideways after it at
/// CammeraFollowSpeed; overlay is the screen shown over the track before a round.
/// </summary>
public class Follow : MonoBehaviour
{
    public GameObject overlay;
    public float distance = 7f;

    void Update()
    {
        if (Ball.b != null && Ball.b.gameObject.activeSelf && GameController.controller.game == GameStatus.LIVE)
        {
            Vector3 position = transform.position;
            position.x = Mathf.Lerp(position.x, Ball.b.transCache.position.x, RemoteCfg.GetFloat(RemoteCfg.Key.CammeraFollowSpeed));
            position.z = Ball.b.transCache.position.z - distance;
            transform.position = position;
        }
    }
}
