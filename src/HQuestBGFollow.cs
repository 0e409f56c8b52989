/*
 * Follows the target horizontally at a scaled rate. After Init, each frame sets x to the target's
 * local x times scale plus the starting x, keeps y fixed and sets z to depth.
 */
using UnityEngine;

public class HQuestBGFollow : MonoBehaviour
{
	[SerializeField] private GameObject target;
	public int depth = 0;
	private Vector3 originalPos;
	private bool bInit = false;
	public float scale = 1.0f;
	private void Awake()
	{
	}
	
	// Update is called once per frame
	private void Update()
	{
		if (bInit)
		{
			// With scale 0.5, a target x of -200 and a starting x of 30, x becomes -70.
			this.gameObject.transform.localPosition = new Vector3(target.transform.localPosition.x * scale + originalPos.x, originalPos.y, depth);
		}
	}

	public void Init()
	{
		originalPos = this.gameObject.transform.localPosition;
		bInit = true;
	}
}
