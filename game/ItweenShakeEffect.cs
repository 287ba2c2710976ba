/*
 * Shakes the object's local position and rotation in bursts that fade out, each followed by a
 * pause of one to two seconds before the next burst. A GIFT-type object only shakes while isShake
 * reports the gift as ready, and otherwise stays at its rest pose. Start records the rest pose,
 * Update chooses the action each frame, and the Shake coroutine restarts the next burst.
 */
using UnityEngine;
using System.Collections;
using System;

public class ItweenShakeEffect : MonoBehaviour
{
    public enum ShakeType
    {
        DEFAULT,
        GIFT
    }

    public ShakeType type;
    /// <summary>
    /// Rest pose recorded in Start; every shake frame offsets from it, so the offsets never add up.
    /// </summary>
    private Vector3 originPosition;
    private Quaternion originRotation;
    private float shake_decay = 0.001f;
    /// <summary>
    /// With a decay of 0.001 per frame from 0.2, a burst lasts 200 frames, about 3.3 seconds at 60
    /// fps.
    /// </summary>
    private float shake_intensity = .2f;

    private float temp_shake_intensity;
    /// <summary>
    /// True while a Shake coroutine is waiting, so Update starts only one at a time.
    /// </summary>
    private bool waitsharking;
    // Use this for initialization
    void Start()
    {
        originPosition = transform.localPosition;
        originRotation = transform.localRotation;
    }

    void OnEnable()
    {
        // Restarts a burst at full strength whenever the object is re-enabled while the gift is
        // ready. A pause cut short by the disable is over either way.
        if (isShake())
        {
            temp_shake_intensity = shake_intensity;
        }
        waitsharking = false;
    }

    // Update is called once per frame
    void Update()
    {
        // DEFAULT objects ignore isShake; any other type snaps back to rest while the gift isn't
        // ready.
        if (type != ShakeType.DEFAULT && !isShake())
        {
            transform.localPosition = originPosition;
            transform.localRotation = originRotation;
        }
        else if (temp_shake_intensity > 0)
        {
            // The position jitter radius is 20 times the intensity, which is 4 units at the start
            // of a burst.
            transform.localPosition = originPosition + UnityEngine.Random.insideUnitSphere * temp_shake_intensity * 20;
            transform.localRotation = new Quaternion(
            originRotation.x + UnityEngine.Random.Range(-temp_shake_intensity, temp_shake_intensity) * .2f,
            originRotation.y + UnityEngine.Random.Range(-temp_shake_intensity, temp_shake_intensity) * .2f,
            originRotation.z + UnityEngine.Random.Range(-temp_shake_intensity, temp_shake_intensity) * .2f,
            originRotation.w + UnityEngine.Random.Range(-temp_shake_intensity, temp_shake_intensity) * .2f);
            // Decays per frame rather than per second, so a burst lasts longer at lower frame
            // rates.
            temp_shake_intensity -= shake_decay;
        }
        else if (!waitsharking)
        {
            waitsharking = true;
            StartCoroutine(Shake());
        }
    }

    IEnumerator Shake()
    {
        // Integer Range(0, 100) gives 0 to 99, so the wait is 1.00 to 1.99 seconds.
        yield return new WaitForSeconds(1f + UnityEngine.Random.Range(0, 100) / 100f);
        temp_shake_intensity = shake_intensity;
        waitsharking = false;
    }

    public static bool isShake()
    {
		// Ready once more than 1800 seconds, or 30 minutes, have passed since the stored
		// hourlygift_time, measured against the local clock.
		DateTime time = DateTime.Parse(Configuration.GetGiftTime("hourlygift_time"));
        double distance_seconds = (DateTime.Now - time).TotalSeconds;
        return distance_seconds > 1800;
    }
}
