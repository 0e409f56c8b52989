/*
 * Drives one material card in the enhance sequence. SetUnitData shows the unit's portrait and
 * plays the flip-in animation. StartMoving then moves the card to m_target over m_timeInterval
 * seconds and plays a bounce. After that it raises ON_MOVE_END, which the enhance animation uses
 * to count arrivals and send the next card.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class UnitEnhanceMaterial : MonoBehaviour {

	[SerializeField] UITexture m_portrait;
	[SerializeField] Animation m_animation;
	[SerializeField] Transform m_target;
	[SerializeField] float m_timeInterval;
	public static GalnovoAction ON_MOVE_END;
	
	private Unit m_unitData;
	
	
	public void SetUnitData(Unit unitdata)
	{
		// A null unit is logged and leaves the card blank and unanimated.
		if(unitdata == null)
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
		var ss = EvbeDor.Service.Get<SoundService>();
		ss.Play("SFX_LEVELUP_CARDFLIP");
		yield return m_animation.PlayAnimationToEnd("1_whitealpha_in", true, this);
	
	}
	
	public IEnumerator StartMoving()
	{
		var ss = EvbeDor.Service.Get<SoundService>();
		ss.Play("SFX_LEVELUP_CARDMOVE");
		yield return this.StartTask(GameGUIUtility.LinearInterpolateTransform(transform, 
			m_target.position, m_timeInterval)).UntilDone;
		// ON_MOVE_END fires only after both the move and the bounce have finished.
		yield return m_animation.PlayAnimationToEnd("2_bounce_in", true, this);
		if(ON_MOVE_END != null)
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
