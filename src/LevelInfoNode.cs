/*
 * Shows an evolution material or a unit in one node; for a unit it also sets the frame, lights one
 * star per rarity tier and keeps the unit for GetUnitData.
 */
using System;
using UnityEngine;

using UnityExtensions;

public class LevelInfoNode : MonoBehaviour
{
	[SerializeField]
	private UILabel m_name;

	[SerializeField]
	private UITexture m_frame;

	[SerializeField]
	private UITexture m_portrait;

	[SerializeField]
	private UISprite m_star1;

	[SerializeField]
	private UISprite m_star2;

	[SerializeField]
	private UISprite m_star3;

	[SerializeField]
	private UISprite m_star4;

	[SerializeField]
	private UISprite m_star5;

	[SerializeField]
	private UISprite m_star6;

	[SerializeField]
	private UISprite m_star7;

	private MUnit m_unit;

	/// <summary>
	/// Hides all stars; SetRarity never dims one, so this is the only reset.
	/// </summary>
	void Awake()
	{
		m_star1.alpha = 0f;
		m_star2.alpha = 0f;
		m_star3.alpha = 0f;
		m_star4.alpha = 0f;
		m_star5.alpha = 0f;
		m_star6.alpha = 0f;
		m_star7.alpha = 0f;

	}

	/// <summary>
	/// Frame, stars and stored unit stay as they were.
	/// </summary>
	public void SetMatData(MEvolutionMaterial mat)
	{
		m_name.SetLocalizedText(mat.MaterialName);
		m_portrait.mainTexture = mat.GetMaterialTexture();
	}

	public void SetUnitData(MUnit unit)
	{
		m_unit = unit;

		m_name.SetLocalizedText(unit.UnitName);
		m_portrait.mainTexture = unit.GetIconThumbnailTexture();
		m_frame.mainTexture = unit.GetSmallFrameTexture();

		SetRarity(unit.RarityTier);

	}

	public MUnit GetUnitData()
	{
		return m_unit;
	}

	/// <summary>
	/// Rarity 3 passes the first three checks, lighting stars 1 to 3; zero or less lights none, and
	/// above 7 lights all seven.
	/// </summary>
	private void SetRarity(Int32 rarity)
	{
		if (rarity > 0)
		{
			m_star1.alpha = 1;
		}
		if (rarity > 1)
		{
			m_star2.alpha = 1;
		}
		if (rarity > 2)
		{
			m_star3.alpha = 1;
		}
		if (rarity > 3)
		{
			m_star4.alpha = 1;
		}
		if (rarity > 4)
		{
			m_star5.alpha = 1;
		}
		if (rarity > 5)
		{
			m_star6.alpha = 1;
		}
		if (rarity > 6)
		{
			m_star7.alpha = 1;
		}
	}
}
