/*
 * Repeatedly plays the Sheen animation on all child Tiles of one randomly chosen type. It waits
 * until none of them is still in that state, then picks a different type. After a round that
 * matched tiles, it waits a whole number of seconds from m_minTineInterval to m_maxTimeInterval
 * inclusive; after an empty round it retries on the next frame.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class GemSheenControl : MonoBehaviour {

  [SerializeField]
  int m_minTineInterval = 1;

  [SerializeField]
  int m_maxTimeInterval = 3;

	// Use this for initialization
	void Start () {
	  this.StartTask(mainFlow());
	}
	
	// Update is called once per frame
	void Update () {
	
	}

  IEnumerator mainFlow()
  {
    Tile.TileType tileType = generateRandomTileType();

    yield return new WaitForSeconds(Random.Range(m_minTineInterval, m_maxTimeInterval + 1));

    while(true)
    {
      int tileCnt = 0;
      foreach(Tile tile in GetComponentsInChildren<Tile>())
      {
        if(tile._tileType == tileType)
        {
          tile.GetComponent<Animator>().Play("Sheen");
          tileCnt++;
        }
      }
      // Two frames pass before polling so the Animator has entered Sheen. Checking sooner could
      // see the old state and end the wait at once.
      yield return null;

      if(tileCnt > 0)
      {
        yield return null;

        bool isSheenRunning = true;
        while(isSheenRunning)
        {
          isSheenRunning = false;
          foreach(Tile tile in GetComponentsInChildren<Tile>())
          {
            if(tile._tileType == tileType)
            {
              if(tile.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Sheen"))
              {
                isSheenRunning = true;
                break;
              }
            }
          }

          yield return null;          
        }
      }

      tileType = generateRandomTileType(tileType);

      if(tileCnt > 0)
      {
        yield return new WaitForSeconds(Random.Range(m_minTineInterval, m_maxTimeInterval + 1));
      }
      else
      {
        yield return null;
      }
    }
  }

  Tile.TileType generateRandomTileType(Tile.TileType exclusiveType = Tile.TileType.kHyper)
  {
    // Picks a value from 0 to 5. If it hits the excluded value, it moves to the next one, wrapping
    // 5 to 0, so the result never equals an excluded value in that range.
    int tileType = Random.Range(0, 6);

    if(tileType == (int)exclusiveType)
    {
      tileType = (tileType + 1) % 6;
    }

    return (Tile.TileType)tileType;
  }
}
