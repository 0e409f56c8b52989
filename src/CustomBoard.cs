/*
 * Holds a board's gem columns and returns the head gem of a column by index, or null when the
 * index is at or past the number of columns.
 */
using UnityEngine;

/// <summary>
/// カスタムのボードに差し替えるクラス
/// </summary>
public class CustomBoard : MonoBehaviour {
    /// <summary>
    /// マス一つの行情報
    /// </summary>
    [System.Serializable]
    public class CustomRow {
        public Tile.TileType gem;
        public Tile.TilePower power;
        bool locked = false;
    }

    public GemColumnGetter[] columns;

    void Start() {
    }

    public Transform GetGemAtColumn(int columnIndex) {
        if (columnIndex >= columns.Length) {
            return null;
        }
        return columns[columnIndex].GetHeadGem();
    }
}
