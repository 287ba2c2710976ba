/*
 * Plays a short scale-up pulse. ActiveAnim resets the timer and shows the object, then Update
 * lerps its scale from start to end over time seconds; the neon-tiles remote setting swaps in
 * larger scales and 0.3 seconds.
 */
using UnityEngine;

public class HitShadowAnim : MonoBehaviour
{
    /// <summary>
    /// t starts above time, so nothing animates until ActiveAnim resets it.
    /// </summary>
    float t = 1.0f;
    float time = 0.1f;
    Vector3 start = new Vector3(0.3f, 0.3f, 1);
    Vector3 end = new Vector3(0.58f, 0.58f, 1);
	// Use this for initialization
	void Start ()
    {
        if(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            start = new Vector3(1.0f, 1.1f, 1.0f);
            end = new Vector3(2.0f, 2.2f, 1);
            time = 0.3f;
        }
	}
    public void ActiveAnim()
    {
        t = 0.0f;
        transform.localScale = start;
        gameObject.SetActive(true);
    }

    // Update is called once per frame
    void Update ()
    {
        if(t < time)
        {
            t += Time.deltaTime;
            transform.localScale = Vector3.Lerp(start, end, t / time);
        }
	}
}
