/*
 * Shows a rarity as a row of stars. The first maxRarity stars are visible; of those, the first
 * currentRarity use the filled sprite and the rest the empty one. Awake hides all stars before
 * Init runs.
 */
using UnityEngine;

public class StarRarityController : MonoBehaviour
{
	[SerializeField]
	private GameObject[] m_starList;

	private void Awake()
	{
		GameObject[] starList = m_starList;
		for (int i = 0; i < starList.Length; i++)
		{
			starList[i].SetActive(false);
		}
	}

	public void Init(int currentRarity, int maxRarity)
	{
		for (int i = 0; i < m_starList.Length; i++)
		{
			GameObject starObject = m_starList[i];
			// For example, current 2 and max 4 with five stars gives 2 filled, 2 empty and 1
			// hidden. A max above the array length shows no extra stars.
			if (i < maxRarity)
			{
				starObject.SetActive(true);
				if (i < currentRarity)
				{
					starObject.GetComponent<UISprite>().SetSprite("rarity_star");
				}
				else
				{
					starObject.GetComponent<UISprite>().SetSprite("rarity_star_empty");
				}
			}
			else
			{
				starObject.SetActive(false);
			}
		}
	}
}
