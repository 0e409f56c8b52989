/*
 * Provides one screen overlay that blocks the puzzle board, optionally darkening it, with extra
 * blocker objects switched along with it. The instance is found lazily by the object name
 * "blocker" or set in Start, and Start hides the blocker at once. SetBlockerActiveForTime also
 * turns gems off, then after the wait restores both.
 */
using UnityEngine;
using System.Collections;

public class PuzzleBlocker : MonoBehaviour
{
    private static PuzzleBlocker _instance = null;
    public static PuzzleBlocker Instance
    {
        get
        {
            if (_instance == null)
            {
                // Only this lazy lookup records the sprite's color as originalColor. When Start
                // sets the instance, the value assigned on the component is kept.
                _instance = GameObject.Find("blocker").GetComponent<PuzzleBlocker>() as PuzzleBlocker;
                if (_instance == null)
                {
                    D.Log("Instance not found", false);
                }
                else
                {
                    SpriteRenderer bs = _instance.GetComponent<SpriteRenderer>();
                    if(bs)
                    {
                        _instance.originalColor = bs.color;
                    }
                }
            }
            return _instance;
        }
    }

    public GameObject[] additionalBlockers;
    public Color originalColor;

    PuzzleMain puzzle;

    // Use this for initialization
    void Start ()
    {
        _instance = this;
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;

	// The blocker starts hidden.
	DisableBlocker ();
    }

	public void EnableBlocker ()
	{
		SetBlockerActive ( true );
	}

	public void DisableBlocker ()
	{
		SetBlockerActive ( false );
	}

    public void SetBlockerActive(bool isActive)
    {
        SetBlockerActive(isActive, true);
    }

    public void SetBlockerActive(bool isActive, bool darkenBoard)
    {
        this.gameObject.SetActive(isActive);
        SpriteRenderer blockerSprite = this.GetComponent<SpriteRenderer>();
        if(blockerSprite)
        {
            if(darkenBoard)
            {
                blockerSprite.color = originalColor;
            }
            else
            {
                // A fully transparent color keeps the board blocked without darkening it.
                blockerSprite.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            }
        }
        // Null entries in the extra list are skipped; the rest follow isActive.
        foreach(GameObject blocky in additionalBlockers)
        {
            if(blocky)
            {
                blocky.SetActive(isActive);
            }
        }
    }

    public void SetBlockerActiveForTime(float blockerActiveTime)
    {
        SetBlockerActive(true, true);
        puzzle.SetGemState(false);
        // The wait runs on this object, so it must stay active; deactivating it stops the
        // coroutine before gems are turned back on.
        StartCoroutine(TimedBlockerActive(blockerActiveTime));
    }

    IEnumerator TimedBlockerActive(float elapse)
    {
        yield return new WaitForSeconds(elapse);
        // Gems are turned back on before the blocker is hidden.
        puzzle.SetGemState(true);
        SetBlockerActive(false, true);
    }
}
