/*
 * Shows a rarity row, with filled stars up to the current rarity, empty stars up to the maximum,
 * and any remaining stars hidden.
 */
using UnityEngine;
using UnityExtensions;

public class StarRarityController : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_starList;

    private void Awake()
    {
        // All stars start hidden so that nothing shows before Init runs.
        foreach (GameObject star in m_starList)
        {
            star.SetActive(false);
        }
    }

    public void Init(int currentRarity, int maxRarity)
    {
        for (int star = 0; star < m_starList.Length; ++star)
        {
            GameObject starObject = m_starList[star];

            // With a maximum of 5 and a current rarity of 3, stars 0 to 2 are filled, 3 and 4 are
            // empty, and any stars after that stay hidden.
            if (star < maxRarity)
            {
                starObject.SetActive(true);

                if (star < currentRarity)
                {
                    starObject.GetComponent<UISprite>().SetSprite("rarity_star");
                }
                else
                {
                    starObject.GetComponent<UISprite>().SetSprite("rarity_star_empty");
                }

                // Every visible star gets the same shared scale, since SetSprite may resize it.
                starObject.transform.localScale = BH6Constants.STAR_TEXTURE_SCALE;
            }
            else
            {
                starObject.SetActive(false);
            }
        }
    }
}
