/*
 * Moves a UI deer rightward at 40 units per second through fixed x stops. It walks to a random
 * middle stop and plays Eat for 6 to 11 seconds, then walks past the last stop, wraps back to the
 * first stop and repeats.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeerAnim : MonoBehaviour
{
    public Animator animator;
    public RectTransform rect;
    int [] positions;
    int nextPositions;
    float eatTime;
    public Image sr;
	// Use this for initialization
	void Start ()
    {
        positions = new[] { -50, 70, 292, 426, 536 };
        // Random.Range with int arguments excludes the max, so with five stops this picks index 1
        // or 2, which is x 70 or 292.
        Walk(Random.Range(1, positions.Length - 2));
    }
	
	// Update is called once per frame
	void Update ()
    {
        if(rect.anchoredPosition.x > positions[positions.Length-1])
        {
            var v = rect.anchoredPosition;
            v.x = positions[0];
            rect.anchoredPosition = v;
            Walk(Random.Range(1, positions.Length - 2));
        }
        else if(rect.anchoredPosition.x < positions[nextPositions])
        {
            rect.anchoredPosition += Vector2.right * Time.deltaTime * 40;
        }
        else if(Mathf.Approximately(eatTime, 0))
        {
            eatTime = Time.time + Random.Range(6, 12);
            animator.Play("Eat");
        }
        else if(eatTime < Time.time)
        {
            eatTime = 0;
            Walk(positions.Length-1);
            animator.StopPlayback();
        }
    }

    public void Walk(int i)
    {
        nextPositions = i;
        animator.Play("Walk");
    }
}
