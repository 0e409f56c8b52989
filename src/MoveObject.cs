/*
 * Slides an object between its starting local position and that position plus m_offset using NGUI
 * position tweens, going out and back once, or repeatedly when m_loop is set.
 */
using UnityEngine;

public class MoveObject : MonoBehaviour
{
	private Vector3 m_originalPosition;
	private Vector3 m_targetPosition;
	[SerializeField]
	private Vector3 m_offset;
	[SerializeField]
	private float m_duration;
	[SerializeField]
	private bool m_loop;
	private void Awake()
	{
		this.m_originalPosition = base.gameObject.transform.localPosition;
		// Both ends are fixed in Awake, so later changes to m_offset or to the position have no
		// effect.
		this.m_targetPosition = this.m_originalPosition + this.m_offset;
	}
	private void Start()
	{
		base.transform.localPosition = this.m_originalPosition;
		this.StartAnimation(null);
	}
	private void StartAnimation(UITweener tweener)
	{
		TweenPosition tweenPosition = TweenPosition.Begin(base.gameObject, this.m_duration, this.m_targetPosition);
		tweenPosition.onFinished = new UITweener.OnFinished(this.ReverseAnimation);
	}
	private void ReverseAnimation(UITweener tweener)
	{
		TweenPosition tweenPosition = TweenPosition.Begin(base.gameObject, this.m_duration, this.m_originalPosition);
		if (this.m_loop)
		{
			tweenPosition.onFinished = new UITweener.OnFinished(this.StartAnimation);
		}
	}
}
