/*
 * Keeps the gold total for the shared unit selection and carries out the sale. Each unit is worth
 * its level × 50 × its rarity tier, and the total is shown on up to two labels. SellUnitsInList
 * removes each selected unit from the player, pays only for the units removed, then clears the
 * selection.
 */
using UnityEngine;
using EvbeDor;

public class UnitSellList : UnitSelectedList {
	private uint m_sale;

	/// <summary>
	/// Index 0 shows the bare amount; index 1 shows a localized prefix and the amount.
	/// </summary>
	[SerializeField] private UILabel[] m_salePrice = new UILabel[2];
	
	public uint SalePrice {
		get {return m_sale; }
	}
	
	protected override void OnEnable() {
		base.OnEnable();
		m_sale = 0;
	}
	
	public override void DisplaySelectedList() {
		base.DisplaySelectedList();
		ComputeSale();
	}
	
	public void ComputeSale() {		
		uint sale = 0;
		foreach(Unit u in UnitSelectedList.selectedList) {
			int level = u.GetCurrentLevel();
			D.Log("Rarity Tier: " + u.getMetaUnit().RarityTier);
			// A level 10 unit of rarity tier 3 adds 10 × 50 × 3 = 1500 gold.
			sale += (uint)( level * 50 * u.getMetaUnit().RarityTier);
		}
		
		m_sale = sale;
		if(UnitSelectedList.selectedList.Count == 0) {
			m_sale = 0;
		}
		if(m_salePrice[0] != null) {
			m_salePrice[0].text = m_sale.ToString();
		}
		
		if(m_salePrice[1] != null) {
			string sellGold = Text.Get("BM_USL_GOLD_DES", TextSubjectVerbAgreement.SINGULAR);
			m_salePrice[1].text = sellGold +" "+ sale;
		}
	}
	
	public void SellUnitsInList() {
		// Recomputes first so m_sale matches the current selection before anything is removed.
		ComputeSale();
		
		foreach(Unit u in UnitSelectedList.selectedList) {
			uint unitId = u.unit_id;
			uint UnitUniqueID = u.ID;
			bool removed = GameUtility.GetGamePlayer().RemoveUnit(u);
			if(!removed) {
				D.Warn("Unable to sell units");
				// Takes the failed unit's price back out of the total.
				m_sale -= (uint)(u.GetCurrentLevel() * 50 * u.getMetaUnit().RarityTier);
			}
			else {
				AnalyticsManager.trackUnit(unitId, UnitUniqueID, EvbeDor.Analytics.TrackingConstants.AREA.UNITS, -1);
			}
		}
		UnitSelectedList.ClearList();
		
		// Only units that were actually removed are paid for.
		GameUtility.GetGamePlayer().AddCoins(m_sale);
		Service.Get<HUDService>().RefreshHUD();
		
		AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.UNIT_SALE, EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD, (int)m_sale , false);
		
		// The total is reset after payout; only the bare-amount label is updated here.
		m_sale = 0;
		if(m_salePrice[0] != null) {
			m_salePrice[0].text = m_sale.ToString();
		}
	}
}
