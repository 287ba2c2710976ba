/*
 * Drives the poster backdrop. A singleton swaps skin sprites and textures by index, plays the
 * poster animation timed to the ball's jump, and cross-fades between background images.
 * SwitchBackGround runs a fade coroutine that swaps the skin halfway through, while Reset stops
 * any running fade and puts the chosen background and skin in place at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PosterManager : MonoBehaviour
{
    public Animation posterEffect;
    public ParticleSystem posterZoomEffect;
    public ParticleSystem posterBubbleEffect;
    public Image mainObjectImg;
    public Sprite[] mainImgs;
    public Image[] posterBgs;
    public Texture2D[] effectZoom;
    public Sprite[] roadSprites;
    public Texture2D[] effectBubble;
    public ParticleSystemRenderer posterZoomEffectRenderer;
    public ParticleSystemRenderer bubbleEffectRenderer;
    public SpriteRenderer roadSpriteRenderer;
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one reached through this field.
    /// </summary>
    public static PosterManager instance;
    public Sprite[] waveSprites;
    void Awake()
    {
        instance = this;
    }

    public void StartEffect()
    {
        StartCoroutine(PosterEffect());
    }

    IEnumerator PosterEffect()
    {
        if (GameController.controller.game == GameStatus.LIVE)
        {
            // Waits for the current jump time less 0.08 s, scaled by the ball's time scale; for a
            // 0.5 s jump at timeScale 1, the effect starts after 0.42 s. Nothing happens unless
            // the game is LIVE.
            float timeEffect = (Spawner.s.GetCurrentJumpTime(false) - 0.08f) / Ball.b.timeScale;
            yield return new WaitForSeconds(timeEffect);
            if (posterEffect != null)
            {
                posterEffect.Play();
                posterZoomEffect.Play();
            }
        }
    }

    /// <summary>
    /// id indexes every skin array in parallel, so each array must have an entry for it. The main
    /// image, zoom renderer and wave effect are optional here, but the bubble and road renderers
    /// are not.
    /// </summary>
    public void SetSkin(int id)
    {
        if (mainObjectImg != null)
        {
            mainObjectImg.sprite = mainImgs[id];
        }
        if (posterZoomEffectRenderer != null)
        {
            posterZoomEffectRenderer.material.SetTexture("_MainTex", effectZoom[id]);
        }
        bubbleEffectRenderer.material.SetTexture("_MainTex", effectBubble[id]);
        roadSpriteRenderer.sprite = roadSprites[id];

        if (WaveEffect.instance != null)
        {
            WaveEffect.instance.ChangeSprite(waveSprites[id]);
        }
    }

    public void Reset(int id)
    {
        StopAllCoroutines();
        // A stopped transition may have hidden the zoom effect.
        if (posterZoomEffect != null)
        {
            posterZoomEffect.gameObject.SetActive(true);
        }
        for (int i = 0; i < posterBgs.Length; i++)
        {
            posterBgs[i].gameObject.SetActive(false);
        }

        posterBgs[id].gameObject.SetActive(true);
        posterBgs[id].canvasRenderer.SetAlpha(1);

        Color color = Color.white;
        roadSpriteRenderer.color = color;
        // The road is reset to opaque white and the main image gets the same colour at half alpha,
        // matching the end state of a transition.
        color.a *= 0.5f;
        if (mainObjectImg != null)
        {
            mainObjectImg.color = color;
        }

        SetSkin(id);
    }

    public void SwitchBackGround(int current, int next, float time)
    {
        StartCoroutine(BackgroundTransition(current, next, time));
    }

    IEnumerator BackgroundTransition(int current, int next, float time)
    {
        posterBgs[next].gameObject.SetActive(true);
        posterBgs[current].CrossFadeAlpha(0, time, false);
        posterBgs[next].canvasRenderer.SetAlpha(0);
        posterBgs[next].CrossFadeAlpha(1, time, false);

        if (posterZoomEffect != null)
        {
            posterZoomEffect.gameObject.SetActive(false);
        }

        float timeCount = 0;
        bool isSetSkin = false;
        Color color = roadSpriteRenderer.color;
        while (timeCount < time)
        {
            timeCount += Time.deltaTime;
            if (timeCount > time / 2 && !isSetSkin)
            {
                isSetSkin = true;
                SetSkin(next);
            }

            // Road alpha follows |1 - 2t/time|. With time 1 it falls to 0.5 at t 0.25 and to 0 at
            // t 0.5, then climbs back to 1, so the skin swapped at the halfway mark changes while
            // the road is invisible.
            float alpha = 1 - (timeCount / time) * 2;
            color.a = Mathf.Abs(alpha);
            roadSpriteRenderer.color = color;
            if (mainObjectImg != null)
            {
                color.a *= 0.5f;
                mainObjectImg.color = color;
            }
            yield return null;
        }
        posterBgs[current].gameObject.SetActive(false);
        if (posterZoomEffect != null)
        {
            posterZoomEffect.gameObject.SetActive(true);
        }
    }
}
