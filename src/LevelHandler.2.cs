/*
 * Fills one level entry from MLevelStats with its stage name and its mbc and cs values. It then
 * picks a state from quest progress: a completed level shows the clear label and the stars from
 * the player's reward, a reached but uncompleted level shows the new marker, and any other level
 * hides the whole entry.
 */
using UnityEngine;
using UnityExtensions;

public class LevelHandler : MonoBehaviour
{
	public LevelHandler()
	{
	}

	#region Editor parameters
	[SerializeField] private UILabel m_levelName;
	[SerializeField] private UILabel m_battles;
	[SerializeField] private UILabel m_energy;
	[SerializeField] private UISprite m_star1;
	[SerializeField] private UISprite m_star2;
	[SerializeField] private UISprite m_star3;
	[SerializeField] private UISprite m_newtest;
	[SerializeField] private UITexture m_new;
	[SerializeField] private UILabel m_clear;
	#endregion

	public void SetData(MLevelStats levelstats)
	{
		// With null stats the entry is left unchanged.
		if (levelstats == null)
			return;

		// The clear and new markers are hidden first, and only the state branch below turns one of
		// them back on.
		if (m_clear != null)
			m_clear.alpha = 0;

		if (m_new != null)
			m_new.gameObject.SetActive(false);
		
		if (m_newtest != null)
			m_newtest.gameObject.SetActive(false);

		if (m_levelName != null)
			m_levelName.text = levelstats.StageName;

		if (m_battles != null)
			m_battles.text = levelstats.mbc.ToString();

		if (m_energy != null)
			m_energy.text = levelstats.cs.ToString();

		if (Service.Get<QuestService>().CheckLevelCompleted(levelstats.ID))
		{
			m_clear.alpha = 1;
			Rewards rewards = GameUtility.GetGamePlayer().GetReward(levelstats.ID);
			if (rewards != null)
			{
				// Each case goes on to the next, so 3 lights stars 3, 2 and 1, 2 lights stars 2
				// and 1, and any value outside 1 to 3 lights none.
				switch (rewards.stars)
				{
					case 3:
						m_star3.color = Color.yellow;
						m_star3.gameObject.SetActive(true);
						goto case 2;
					case 2:
						m_star2.color = Color.yellow;
						m_star2.gameObject.SetActive(true);
						goto case 1;
					case 1:
						m_star1.color = Color.yellow;
						m_star1.gameObject.SetActive(true);
						break;
				}
			}
		}
		else if (Service.Get<QuestService>().IsReachedQuest(levelstats.ID))
		{
			m_newtest.gameObject.SetActive(true);
		}
		else
		{
			// An unreached level hides this whole entry object.
			gameObject.SetActive(false);
		}
	}
}
