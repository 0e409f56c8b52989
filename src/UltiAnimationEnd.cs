/*
 * Passes an animation's completion callback on to PuzzleMain's ultimate-animation handler, using
 * the PuzzleMain found once in Awake.
 */
using UnityEngine;

public class UltiAnimationEnd : MonoBehaviour
{
    PuzzleMain puzzle;

    // Use this for initialization
    void Awake()
    {
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
    }
    
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnComplete()
    {
        if (puzzle)
        {
            puzzle.OnCompleteUltiAnimation();
        }
    }
}
