/*
 * Shows a text marker that plays the checkpoint sound and slides away before disabling itself,
 * once the Ball enters its trigger or StartHide is called.
 */
using System.Collections;
using UnityEngine;

public class LineBreak : MonoBehaviour
{
    public TextMesh text;
    Vector3 originalPosition;
    /// <summary>
    /// Lets the hide run only once per activation; OnEnable clears it so a reused object can
    /// trigger again.
    /// </summary>
    bool isHiding;

    // Use this for initialization
    void Start()
    {
        originalPosition = transform.localPosition;
        GetComponent<Renderer>().sortingLayerName = "Front";
    }

    void OnEnable()
    {
        isHiding = false;
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.name.Equals("Ball") && !isHiding)
        {
            StartCoroutine(Hide());
            SoundManager.instance.PlayCheckPoint();
            isHiding = true;
        }
    }

    public void SetText(string str)
    {
        text.text = str;
    }

    public void StartHide()
    {
        if (!isHiding)
        {
            StartCoroutine(Hide());
            SoundManager.instance.PlayCheckPoint();
            isHiding = true;
        }
    }

    IEnumerator Hide(float time = 0.5f)
    {
        float timeCount = 0;
        while (timeCount < time)
        {
            timeCount += Time.deltaTime;
            // Moves along -z at 20 units per second, about 10 units over the default 0.5 s, and
            // the end restores the local position cached in Start.
            transform.position += Vector3.back * Time.deltaTime * 20;
            yield return null;
        }
        transform.localPosition = originalPosition;
        gameObject.SetActive(false);
    }

}
