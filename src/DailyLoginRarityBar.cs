/*
 * Turns the first number sprites green and leaves the rest as they were.
 */
using UnityEngine;

public class DailyLoginRarityBar : MonoBehaviour
{
	[SerializeField] private UISprite[] m_bar;
	
	public void SetLightUp(int number)
	{
		for(int i = 0; i < number; i++)
		{
			m_bar[i].spriteName = "rarity_bar_green";
		}
	}
}
