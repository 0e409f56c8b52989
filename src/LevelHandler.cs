/*
 * Fills one quest level row from its stats and picks one of three states through the quest
 * service. A cleared level shows up to three yellow stars, a reached level shows the new marker,
 * and a level that is neither hides the whole row.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class LevelHandler : MonoBehaviour
{
	[SerializeField]
	private UILabel m_levelName;
	[SerializeField]
	private UILabel m_battles;
	[SerializeField]
	private UILabel m_energy;
	[SerializeField]
	private UISprite m_star1;
	[SerializeField]
	private UISprite m_star2;
	[SerializeField]
	private UISprite m_star3;
	[SerializeField]
	private UISprite m_newtest;
	[SerializeField]
	private UITexture m_new;
	[SerializeField]
	private UILabel m_clear;

	public void SetData(MLevelStats levelstats)
	{
		if (levelstats == null)
			return;

		// The clear label and new markers are reset first, so only the branch below decides which
		// of them shows.
		if (m_clear != null)
		{
			m_clear.alpha = 0f;
		}

		if (m_new != null)
		{
			m_new.gameObject.SetActive(false);
		}

		if (m_newtest != null)
		{
			m_newtest.gameObject.SetActive(false);
		}

		if (m_levelName != null)
		{
			m_levelName.text = levelstats.StageName;
		}

		if ( m_battles != null)
		{
			m_battles.text = levelstats.mbc.ToString();
		}

		if( m_energy != null)
		{
			m_energy.text = levelstats.cs.ToString();
		}

		if (Service.Get<QuestService>().CheckLevelCompleted(levelstats.ID))
		{
			m_clear.alpha = 1f;
			Rewards r = GameUtility.GetGamePlayer().GetReward(levelstats.ID);
			// Only star counts from 1 to 3 count, and they light cumulatively. For example, 2
			// stars colours and shows star2 and star1 and leaves star3 as it was, while 0 or 4
			// lights none.
			if (r != null && r.stars >= 1 && r.stars <= 3)
			{
				if (r.stars >= 3)
				{
					m_star3.color = Color.yellow;
					m_star3.gameObject.SetActive(true);
				}
				if (r.stars >= 2)
				{
					m_star2.color = Color.yellow;
					m_star2.gameObject.SetActive(true);
				}
				m_star1.color = Color.yellow;
				m_star1.gameObject.SetActive(true);
			}
		}
		else if (Service.Get<QuestService>().IsReachedQuest(levelstats.ID))
		{
			m_newtest.gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
