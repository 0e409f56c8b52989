/*
 * Prices and performs a fusion that feeds the selected material units into the unit currently
 * shown by UnitSoloDisplay. ComputeCost fills m_cost and xp from the shared selection and updates
 * the labels. FuseUnitInList relies on those values. It rechecks coins through CheckPrerequisite,
 * removes the materials and raises the skill level. It then rolls a bonus multiplier that scales
 * xp, grants the experience and charges the coins. ComputeCost therefore has to run after each
 * change to the selection and before a fusion.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using EvbeDor;
using EvbeDor.Analytics;

// Handles the list of gameobject selected from dynamic lists
public class UnitMaterialList : UnitSelectedList {
	
	/// <summary>
	/// Only index 0 is written here; it shows the computed cost.
	/// </summary>
	[SerializeField] private UILabel[] m_costprice 		= new UILabel[2];
	/// <summary>
	/// Index 0 shows the base xp gain; index 1 is the bonus multiplier label that CheckAdditionalXp
	/// shows or hides.
	/// </summary>
	[SerializeField] private UILabel[] m_xpgained 		= new UILabel[2];

	[SerializeField] private UILabel  m_success;

	private uint m_cost;
	private float xp;
	private Unit m_unit;

	/// <summary>
	/// ComputeCost raises this with the truncated xp and the target unit, so listeners can preview
	/// the new stats.
	/// </summary>
	public static GalnovoAction FUSE_POTENTIAL;
			
	public uint Cost
	{
		get
		{
			return m_cost;
		}
	}
	
	public uint Exp
	{
		get
		{
			return (uint)xp;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
	}
		
	public override void DisplaySelectedList()
	{
		base.DisplaySelectedList();
	}	
	
	public void ComputeCost()
	{
		Unit unitDisplay = UnitSoloDisplay.unitdata;
		
		uint currentcost = 0;
		float currentexp = 0;
		
		foreach(Unit unit in selectedList)
		{
			int unitDisplayLevel = unitDisplay.GetCurrentLevel();
			// Every material adds the target's level times 100, so three materials on a level 20
			// target cost 6000.
			currentcost += (uint)(unitDisplayLevel * 100); // level * 100
			
			// Ids 205 to 219 form five groups of three. The loop steps i by 3, and the offset
			// within a group picks the fixed xp, so 209 = 206 + 3 gives 10000.
			if(unit.unit_id > 204 && unit.unit_id < 220) // fuse unit using evolution materials
			{
				float exp = 0;
				for(int i = 0; i < 15; i+=3)
				{
					if(unit.unit_id == 205 + i)
					{
						exp = 2000;
						break;
					}
					
					if(unit.unit_id == 206 + i)
					{
						exp = 10000;
						break;
					}
					
					if(unit.unit_id == 207 + i)
					{
						exp = 50000;
						break;
					}
				}
				
				// A material that shares the target's element gives 1.5 times as much, so a
				// same-element 209 yields 15000.
				currentexp += unitDisplay.getMetaUnit().UnitElement == unit.getMetaUnit().UnitElement ? exp*1.5f : exp; 
			}
			else
			{
				// Other units give level * 100 * rarity tier * 2, so level 10 at tier 3 gives
				// 6000, or 9000 with a matching element.
				currentexp += unitDisplay.getMetaUnit().UnitElement == unit.getMetaUnit().UnitElement ? unit.GetCurrentLevel() * 100 * unit.getMetaUnit().RarityTier * 2 * 1.5f : unit.GetCurrentLevel() * 100 * unit.getMetaUnit().RarityTier * 2;
			}
		}
		
		m_cost = currentcost;
		xp = currentexp;
		
		if(selectedList.Count == 0)
		{
			m_cost = 0;
			xp = 0;
		}

		if( m_costprice.Length > 0 && m_costprice[0] != null)
		{
			m_costprice[0].text = m_cost.ToString();
		}

		if( m_xpgained.Length > 0 && m_xpgained[0] != null)
		{
			m_xpgained[0].text = string.Format("+{0}",xp);
		}
		
		if(FUSE_POTENTIAL != null)
		{
			D.Warn("Calculating New stats");
			FUSE_POTENTIAL.InvokeEvent((int)xp, unitDisplay);
		}
	}
	
	/// <summary>
	/// Compares the cost from the last ComputeCost with the player's coins. When the player is
	/// short, it shows the error popup with the cost filled into the description and returns false.
	/// </summary>
	public bool CheckPrerequisite()
	{
		if(m_cost > GameUtility.GetGamePlayer().GetCoins())
		{
			string m_localizedTitle		= Text.Get("BM_UEL_ERROR_TITLE");
			string m_localizedDesc		= Text.Get("BM_UEL_ERROR_DES");
			string m_localizedBtn		= Text.Get("BM_UEL_ERROR_BTN");
			
			Service.Get<PopupService>().ShowErrorPopup(m_localizedTitle, string.Format(m_localizedDesc, m_cost), ErrorType.NotEnoughCoins, m_localizedBtn, null);
			
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Rolls one value in [0,1]: below 0.1 doubles xp, between 0.1 and 0.3 multiplies it by 1.5,
	/// and anything else leaves it unchanged. The returned multiplier matches the roll. It changes
	/// xp in place, so each call compounds on the last.
	/// </summary>
	private float CheckAdditionalXp()
	{
		//XP CHECK IF SUCCESSFUL
		float randomVal = UnityEngine.Random.Range(0f,1f);
		float multi = 1.0f;
		m_success.gameObject.SetActive(true);
		
		// A target at max level gets no roll and a factor of 1, and the multiplier label is
		// hidden.
		if(UnitSoloDisplay.unitdata.GetCurrentLevel() == UnitSoloDisplay.unitdata.getMetaUnit().MaxLevel)
		{
			m_xpgained[1].enabled = false;
			return multi = 1.0f;
		}

		if( randomVal < 0.1f)
		{
			m_success.SetLocalizedText("LVL_SUPER_SUCCESS");
			multi = 2.0f;
			xp *= 2.0f;

			if(m_xpgained[1] != null)
			{
				m_xpgained[1].enabled = true;
				m_xpgained[1].text =  string.Format(Text.Get("LVL_MULTIPLIER"),multi);
			}

		}
		else if( randomVal > 0.1f  && randomVal < 0.3f)
		{
			m_success.SetLocalizedText("LVL_GREAT_SUCCESS");
			multi = 1.5f;
			xp *= 1.5f;

			if(m_xpgained[1] != null)
			{
				m_xpgained[1].enabled = true;
				m_xpgained[1].text =  string.Format(Text.Get("LVL_MULTIPLIER"),multi);
			}
		}
		else 
		{
			m_success.SetLocalizedText("LVL_SUCCESS");
			m_xpgained[1].enabled = false;
		}


		
		return multi;
	}
	
	public bool FuseUnitInList()
	{
		GamePlayer player = GameUtility.GetGamePlayer();

		if(!CheckPrerequisite()) return false;

		rareUnit = false;
		int skill_level = 0;
		List<UInt32> ids = new List<UInt32>();
		// Iterates the static selection that is shared with UnitSelectedList.
		foreach(Unit unit in UnitSelectedList.selectedList)
		{
			ids.Add(unit.unit_id);

			// Each material sharing the target's active skill adds one skill level, up to a cap of
			// 10 that counts the levels already gained in this fusion.
			if(UnitSoloDisplay.unitdata.GetActiveSkillID() == unit.GetActiveSkillID() && UnitSoloDisplay.unitdata.skill_level + skill_level < 10)
			{
				skill_level++;
			}

			AnalyticsManager.trackUnit(unit.unit_id, unit.ID , TrackingConstants.AREA.UNITS, -1);

			// A failed removal stops the fusion at once, before any skill level, xp or coins are
			// applied.
			if(!player.RemoveUnit(unit))
			{
				D.Error("Unable to remove unit");
				return false;
			}
		}

		if(skill_level > 0)
		{
			UnitSoloDisplay.unitdata.skill_level+=skill_level;
			// One second later the coroutine replaces the success rating set below with the skill
			// message.
			StartCoroutine(ShowSkillLeveled());
		}

		// This must run before AddUnitExp so the granted xp includes the bonus. Exp, read
		// afterwards for analytics, also reports the multiplied value.
		float multi = CheckAdditionalXp();
		GameUtility.GetGamePlayer().AddUnitExp(UnitSoloDisplay.unitdata, (int)xp);

		AnalyticsManager.trackUnitFusion(UnitSoloDisplay.unitdata, multi, Exp, ids);
		// Coins are charged only after the xp has been granted.
		player.DeductCoins(m_cost);
		Service.Get<HUDService>().RefreshHUD();

		AnalyticsManager.trackResourceSpending(	TrackingConstants.SPEND_EVENT.ENHANCE_UNIT,
												TrackingConstants.RESOURCE_TYPE.GOLD,
						                        int.Parse(m_cost.ToString()),
												"level_up",
												1);

		return true;
	}

	private IEnumerator ShowSkillLeveled()
	{
		yield return new WaitForSeconds(1.0f);
		m_success.text = Text.Get("LVL_SKILL_SUCCESS");
		yield break;
	}
}
