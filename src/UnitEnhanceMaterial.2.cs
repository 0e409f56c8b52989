/*
 * Represents one material card. SetUnitData shows a unit's thumbnail and plays the flip-in sound
 * and clip. StartMoving slides the card to m_target, plays the bounce clip and raises the static
 * ON_MOVE_END, which listeners use to chain the next card.
 */
using System.Collections;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class UnitEnhanceMaterial : MonoBehaviour
{
	[SerializeField]
	private UITexture m_portrait;

	[SerializeField]
	private Animation m_animation;

	[SerializeField]
	private Transform m_target;

	[SerializeField]
	private float m_timeInterval;

	private Unit m_unitData;

	public static GalnovoAction ON_MOVE_END;

	public void SetUnitData(Unit unitdata)
	{
		// A null unit logs an error and leaves the card with no portrait and no animation.
		if (unitdata == null)
		{
			D.Error("Unit Data is missing.");
			return;
		}
		m_unitData = unitdata;
		m_portrait.SetTexture(m_unitData.GetIconThumbnailTexture());
		this.StartTask(PlayAnimation());
	}

	private IEnumerator PlayAnimation()
	{
		EvbeDor.Service.Get<SoundService>().Play("SFX_LEVELUP_CARDFLIP");
		yield return m_animation.PlayAnimationToEnd("1_whitealpha_in", true, this);
	}

	public IEnumerator StartMoving()
	{
		EvbeDor.Service.Get<SoundService>().Play("SFX_LEVELUP_CARDMOVE");
		yield return this.StartTask(GameGUIUtility.LinearInterpolateTransform(base.transform, m_target.transform.position, m_timeInterval)).UntilDone;
		m_animation.TryPlayClip("2_bounce_in");
		if (ON_MOVE_END != null)
		{
			ON_MOVE_END.InvokeEvent();
		}
	}

	private void Move()
	{
	}

	private void EndAnimation()
	{
	}
}
