using UnityEngine;

public class FrontObject : MonoBehaviour 
{
	void OnEnable()
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		transform.position = transform.parent.position;
	}
}
