/*
 * Returns the head gem of a column from the serialized GemColumnGetter array, or null for any
 * index at or beyond the column count.
 */
using System;

public class CustomBoard : UnityEngine.MonoBehaviour {

	[System.Serializable]
	public class CustomRow {
		public Tile.TileType gem;
		public Tile.TilePower power;
		private bool locked;
	}

	public GemColumnGetter[] columns;

	private void Start() {
	}

	public UnityEngine.Transform GetGemAtColumn(int columnIndex) {
		if(columnIndex >= columns.Length) {
			return null;
		}

		return columns[columnIndex].GetHeadGem();
	}
}
