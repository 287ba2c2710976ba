/*
 * Each frame while the left system plays, emits from just one of two particle systems depending on
 * the horizontal direction of movement since the last frame. The right system emits when x grew,
 * and the left one otherwise, including standing still.
 */
using UnityEngine;


public class HandEffect : MonoBehaviour
{
    public ParticleSystem left, right;
    /// <summary>
    /// Emission modules are handles into their particle systems, so setting rateOverTime on these
    /// cached copies changes the live emission.
    /// </summary>
    ParticleSystem.EmissionModule leftEmi, rightEmi;
    private float lastX;
    private void Start()
    {
        leftEmi = left.emission;
        rightEmi = right.emission;
    }
    private void Update()
    {
        if (left.isPlaying)
        {
            if (this.transform.position.x - lastX > 0)
            {
                leftEmi.rateOverTime = 0;
                rightEmi.rateOverTime = 1.8f;
            }
            else
            {
                leftEmi.rateOverTime = 1.8f;
                rightEmi.rateOverTime = 0;
            }
            // lastX only advances while left is playing, so the first frame after a restart
            // compares against the position from when it last stopped.
            lastX = this.transform.position.x;
        }
    }
}
