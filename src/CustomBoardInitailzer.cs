/*
 * Builds a custom board in Awake by instantiating the board prefab and filling each column with
 * six copies of the first gem prefab. This component then owns that board and destroys it when it
 * is itself destroyed.
 */
using UnityEngine;

/// <summary>
/// キャラクターの初期配置を決められずキャラ生成後に操作するのは重複した処理が増えるため、
/// ボードの生成段階に干渉してボードのParent設定を行う処理
/// </summary>
public class CustomBoardInitailzer : MonoBehaviour {
    [SerializeField] CustomBoard m_customBoardPrefab;
    [SerializeField] Tile[] m_gemPrefabs;

    CustomBoard m_customBoard;

    void Awake() {
        m_customBoard = CreateBoard();
    }

    void OnDestroy() {
        if (null != m_customBoard) {
            GameObject.Destroy(m_customBoard.gameObject);
        }
    }

    // Use this for initialization
    void Start () {
        // Disables itself after Start; the board already exists from Awake.
        this.enabled = false;
    }

    /// <summary>
    /// Custom Boardを生成して置換する
    /// </summary>
    public CustomBoard CreateBoard() {
        if (null == m_customBoardPrefab) {
            D.Error("m_customBoardPrefab is null.");
            return null;
        }
        CustomBoard newBoard = Instantiate(m_customBoardPrefab) as CustomBoard;
        if (null == newBoard || newBoard.columns == null) {
            return null;
        }

        // At least six columns are required; any extra columns are filled too, six tiles each.
        if (newBoard.columns.Length < 6) {
            D.Error("invalid number of column.");
            return null;
        }

        foreach (var column in newBoard.columns) {
            for (int i = 0; i < 6; ++i) {
                // Always uses the first gem prefab, so every tile starts as that same gem.
                Tile newTile = Instantiate(m_gemPrefabs[0]) as Tile;
                newTile.transform.parent = column.gameObject.transform;
            }
        }

        return newBoard;
    }
}
