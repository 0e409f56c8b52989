/*
 * Turns the first `number` bar sprites green and never resets the rest, so `number` must not
 * exceed the array length.
 */
using UnityEngine;

public class DailyLoginRarityBar : MonoBehaviour {
    [SerializeField]
    UISprite[] m_bar = null;

    public void SetLightUp(int number)
    {
        for(int i = 0 ; i < number ; ++i)
        {
            m_bar[i].spriteName = "rarity_bar_green";
        }
    }
}
