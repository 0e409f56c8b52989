/*
 * Holds four references that start null; no code in the class reads or sets them.
 */
using UnityEngine;

public class PuzzleDebugMenu : MonoBehaviour {
    PuzzleMain m_puzzleMain = null;
    CharacterMeshController m_characterMeshController = null;
    WaveManager m_waveManager = null;
    PlayerController m_player = null;
}
