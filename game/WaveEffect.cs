/*
 * Animates wave images from a pooled set. Each Hit waits for the ball's jump, borrows up to three
 * random unused images, grows and shrinks their fill amount over one second, and then returns them
 * to the pool.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class WaveEffect : MonoBehaviour
{
    public static WaveEffect instance;
    public Image[] waveImages;

    /// <summary>
    /// Indices of images not used by a running wave. Overlapping waves draw from this list, so they
    /// never share an image.
    /// </summary>
    public List<int> inActiveIds = new List<int>();

    void Awake()
    {
        for (int i = 0; i < waveImages.Length; i++)
        {
            inActiveIds.Add(i);
            waveImages[i].fillAmount = 0;
        }
        instance = this;
    }

    public static void Hit()
    {
        if (instance != null)
        {
            instance.StartCoroutine(instance.Wave());
        }
    }

    public void ChangeSprite(Sprite spr)
    {
        for (int i = 0; i < waveImages.Length; i++)
        {
            waveImages[i].sprite = spr;
        }
    }

    public IEnumerator Wave()
    {
        float time = Spawner.s.GetCurrentJumpTime(false) / Ball.b.timeScale;
        float delay = time - (0.08f / Ball.b.timeScale);
        yield return new WaitForSeconds(delay);

        float max = 1;
        var item1 = PullItem();
        var item2 = PullItem();
        var item3 = PullItem();

        // The fill peak scales inversely with jump time and then by a random 50 to 100 percent: a
        // 0.5 s jump gives 0.7, so peaks fall between 0.35 and 0.7.
        float scale = 0.35f / time;
        float amount1 = scale * Random.Range(50f, 100f) / 100f;
        float amount2 = scale * Random.Range(50f, 100f) / 100f;
        float amount3 = scale * Random.Range(50f, 100f) / 100f;

        float timeCount = max;
        while (timeCount > 0)
        {
            timeCount -= Time.deltaTime;

            // A triangle that goes from 0 at the start to 1 half a second in and back to 0 at the
            // end of the second.
            float ramp = 1 - Mathf.Abs(1 - (timeCount / max) * 2);
            if (item1.Value != null)
            {
                item1.Value.fillAmount = ramp * amount1;
            }

            if (item2.Value != null)
            {
                item2.Value.fillAmount = ramp * amount2;
            }

            if (item3.Value != null)
            {
                item3.Value.fillAmount = ramp * amount3;
            }

            yield return null;
        }

        PushItem(item1);
        PushItem(item2);
        PushItem(item3);
    }

    KeyValuePair<int, Image> PullItem()
    {
        // With the pool empty the image is null, so the wave skips it and PushItem does not return
        // it, and id 0 is never added twice.
        int id = 0;
        Image img = null;
        if (inActiveIds.Count > 0)
        {
            id = inActiveIds[Random.Range(0, inActiveIds.Count)];
            img = waveImages[id];
            inActiveIds.Remove(id);
        }
        return new KeyValuePair<int, Image>(id, img);
    }

    void PushItem(KeyValuePair<int, Image> item)
    {
        if (item.Value != null)
        {
            inActiveIds.Add(item.Key);
        }
    }
}
