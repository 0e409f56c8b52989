using UnityEngine;

public class AnimationTrigger : MonoBehaviour {

	Animator animController;
	// Use this for initialization
	void Start () {
		// Needs an Animator on the same object; StartAnimation before Start runs, or without one,
		// throws.
		animController = gameObject.GetComponent<Animator>();
	}
	// Update is called once per frame
	void Update () {
		
	}
	
	public void StartAnimation()
	{
		animController.SetTrigger("Start");
	}
}
