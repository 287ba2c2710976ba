/*
 * Shows one, two or three collectible stars under a given parent. When they are eaten, it records
 * the count in GameController and swaps each visible star for its particle effect.
 */
using UnityEngine;

public class StarManager : MonoBehaviour
{
    public GameObject[] stars;
    public ParticleSystem[] effects;
    int count = 0;
    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Reparents with worldPositionStays false, so the stars keep their local layout under pos.
    /// Count 1 shows the middle star, 2 shows the outer pair 1 unit out, and any other value,
    /// including 0, shows all three with the outer pair 1.8 units out.
    /// </summary>
    public void SetStars(int count, Transform pos)
    {
        gameObject.SetActive(true);
        transform.SetParent(pos, false);
        this.count = count;
        if (count == 1)
        {
            stars[0].SetActive(false);
            stars[1].SetActive(true);
            stars[2].SetActive(false);
        }
        else if (count == 2)
        {
            stars[0].SetActive(true);
            stars[1].SetActive(false);
            stars[2].SetActive(true);

            stars[0].transform.localPosition = Vector3.left * 1f;
            stars[2].transform.localPosition = Vector3.right * 1f;
        }
        else
        {
            stars[0].SetActive(true);
            stars[1].SetActive(true);
            stars[2].SetActive(true);

            stars[0].transform.localPosition = Vector3.left * 1.8f;
            stars[2].transform.localPosition = Vector3.right * 1.8f;
        }
    }

    public bool IsActive()
    {
        return stars[0].activeSelf || stars[1].activeSelf || stars[2].activeSelf;
    }

    /// <summary>
    /// The count stored by SetStars is written even if no star is still visible. The outer effects
    /// are moved onto their stars, while the middle effect keeps its own place.
    /// </summary>
    public void Eat()
    {
        GameController.controller.stars = count;

        if (stars[0].activeSelf)
        {
            stars[0].SetActive(false);
            effects[0].gameObject.SetActive(true);
            effects[0].Play();
            effects[0].transform.localPosition = stars[0].transform.localPosition;
        }

        if (stars[1].activeSelf)
        {
            stars[1].SetActive(false);
            effects[1].gameObject.SetActive(true);
            effects[1].Play();
        }

        if (stars[2].activeSelf)
        {
            stars[2].SetActive(false);
            effects[2].gameObject.SetActive(true);
            effects[2].Play();
            effects[2].transform.localPosition = stars[2].transform.localPosition;
        }
    }

    public void Deactive()
    {
        stars[0].SetActive(false);
        stars[1].SetActive(false);
        stars[2].SetActive(false);
    }
}
