/*
 * The unit panel of the cash bundle popup: shows the featured unit's name, rarity stars and its
 * level 1 stats from the unit table.
 */
using UnityEngine;

public class CashBundleUnitInfoHandler : MonoBehaviour
{
	[SerializeField] private UILabel m_nameLabel;
	[SerializeField] private UISprite[] m_starList;
	[SerializeField] private UILabel m_hpLabel;
	[SerializeField] private UILabel m_atkLabel;
	[SerializeField] private UILabel m_recLabel;

	public void Init(Unit unit)
	{
		MUnit unitMeta = unit.getMetaUnit();

		m_nameLabel.text = Text.Get(unitMeta.UnitName);
		// One star per rarity tier; the rest of the slots are hidden.
		for (int i = 0; i < m_starList.Length; ++i)
		{
			m_starList[i].gameObject.SetActive(i < unitMeta.RarityTier);
		}
		m_hpLabel.text = unitMeta.MinHP.ToString();
		m_atkLabel.text = unitMeta.MinAttack.ToString();
		m_recLabel.text = unitMeta.MinRecovery.ToString();
	}
}
