using UnityEngine;

/// <summary>
/// Scene-wide holder of the shared gameplay objects: trail, burst and burn effects, the diamond
/// pickup, the ball shadow and the star pickup.
/// </summary>
public class GameItems : MonoBehaviour
{
    public static GameItems instance;
    public ParticleSystem brustEffect;
    public ParticleSystem burnedEffect;
    public ParticleSystem trailParticleSystem;
    public GameObject diamond;
    public GameObject shadowBall;
    public StarManager starManager;

    void Awake()
    {
        instance = this;
    }
}
