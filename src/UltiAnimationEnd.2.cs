using UnityEngine;

public class UltiAnimationEnd : MonoBehaviour {

    private PuzzleMain puzzle;
    void Awake() {
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Passes the end-of-animation callback on to the puzzle; nothing happens if no PuzzleMain was
    /// found in Awake.
    /// </summary>
    public void OnComplete()
    {
        if (puzzle)
        {
            puzzle.OnCompleteUltiAnimation();
        }
    }
}
