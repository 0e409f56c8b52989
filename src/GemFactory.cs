/*
 * Makes the battle board's gems. Each gem is the prefab of its tile type with an overlay for its
 * power (stripe overlays per colour, the others per power) and, when it is encrypted, a lock that
 * EncryptGemDisplayController breaks later; onGemCreateCallback then lets the board place it.
 * Random gems follow the level's drop rates: six weights for red, blue, green, yellow, purple and
 * healing (MLevelStats.DEFAULT_DROP_RATES); a gem's chance is its weight over their sum.
 */
using System;
using UnityEngine;

public class GemFactory : MonoSingleton<GemFactory>
{
	/// <summary>The colours the drop rates weigh, in the order of the rates.</summary>
	static readonly Tile.TileType[] DROP_TYPES = { Tile.TileType.kRed, Tile.TileType.kBlue, Tile.TileType.kGreen, Tile.TileType.kYellow, Tile.TileType.kPurple, Tile.TileType.kHealing };

	[SerializeField] private GameObject[] m_tilePrefabs;			// by Tile.TileType
	[SerializeField] private GameObject[] m_powerOverlays;			// by Tile.TilePower
	[SerializeField] private GameObject[] m_horizontalOverlays;		// by Tile.TileType
	[SerializeField] private GameObject[] m_verticalOverlays;		// by Tile.TileType

	private int[] m_dropRates = MLevelStats.DEFAULT_DROP_RATES;

	/// <summary>Raised with every gem made, before it is returned.</summary>
	public event Action<Tile> onGemCreateCallback;

	protected override bool isPersistent
	{
		get { return false; }
	}

	/// <summary>Six non-negative weights with a positive sum.</summary>
	public static bool IsValidDropRates(int[] dropRates)
	{
		if (dropRates == null || dropRates.Length != DROP_TYPES.Length)
		{
			return false;
		}
		int sum = 0;
		foreach (int rate in dropRates)
		{
			if (rate < 0)
			{
				return false;
			}
			sum += rate;
		}
		return sum > 0;
	}

	/// <summary>Invalid rates are ignored and the current ones kept.</summary>
	public void UpdateDropRates(int[] dropRates)
	{
		if (IsValidDropRates(dropRates))
		{
			m_dropRates = dropRates;
		}
		else
		{
			D.Warn("GemFactory: invalid drop rates ignored");
		}
	}

	public Tile InstantiateNewGem(Vector3 pos, int x, int y, Tile.TileType type, Tile.TilePower power = Tile.TilePower.kEmpty, int lockCount = 0)
	{
		GameObject prefab = Pick(m_tilePrefabs, (int)type);
		GameObject go = (prefab != null) ? (GameObject)Instantiate(prefab, pos, transform.rotation) : new GameObject("Gem_" + type);
		go.transform.position = pos;
		Tile tile = go.GetComponent<Tile>();
		if (tile == null) tile = go.AddComponent<Tile>();
		tile.CreateEmptyGem = true;
		tile.Type = type;
		tile.Power = power;
		tile.lockCount = lockCount;
		tile.SetIndices(x, y);

		GameObject overlay = null;
		if (power == Tile.TilePower.kHorizontal)
		{
			overlay = Pick(m_horizontalOverlays, (int)type);
		}
		else if (power == Tile.TilePower.kVertical)
		{
			overlay = Pick(m_verticalOverlays, (int)type);
		}
		else if (power != Tile.TilePower.kEmpty && power != Tile.TilePower.kHyper)
		{
			overlay = Pick(m_powerOverlays, (int)power);
		}
		if (lockCount > 0)
		{
			if (overlay == null) overlay = Pick(m_powerOverlays, (int)Tile.TilePower.kEncrypt);
			if (go.GetComponent<EncryptGemDisplayController>() == null)
			{
				go.AddComponent<EncryptGemDisplayController>();
			}
		}
		if (overlay != null)
		{
			// The overlay sits just in front of the gem.
			GameObject o = (GameObject)Instantiate(overlay, new Vector3(pos.x, pos.y, -0.125f), transform.rotation);
			o.transform.parent = go.transform;
		}
		if (go.GetComponent<GemMovement>() == null)
		{
			go.AddComponent<GemMovement>();
		}

		if (onGemCreateCallback != null)
		{
			onGemCreateCallback(tile);
		}
		return tile;
	}

	public Tile InstantiateRandomGem(Vector3 pos, int x, int y)
	{
		return InstantiateNewGem(pos, x, y, RandomType());
	}

	/// <summary>
	/// Draws until the gem would not make three in a row with the two gems left of it or the two
	/// below it, so a board filled left to right and bottom to top starts without matches. A colour
	/// is tried at most once a round: when all would match, the last one drawn is kept.
	/// </summary>
	public Tile InstantiateRandomGemNoCombo(Vector3 pos, int x, int y, GameObject[,] gemArray)
	{
		Tile.TileType type = RandomType();
		for (int tries = 0; tries < 32 && (Matches(gemArray, type, x - 1, y, x - 2, y) || Matches(gemArray, type, x, y - 1, x, y - 2)); tries++)
		{
			type = RandomType();
		}
		return InstantiateNewGem(pos, x, y, type);
	}

	static bool Matches(GameObject[,] gemArray, Tile.TileType type, int x1, int y1, int x2, int y2)
	{
		return SameType(gemArray, type, x1, y1) && SameType(gemArray, type, x2, y2);
	}

	static bool SameType(GameObject[,] gemArray, Tile.TileType type, int x, int y)
	{
		if (gemArray == null || x < 0 || y < 0 || x > gemArray.GetUpperBound(0) || y > gemArray.GetUpperBound(1) || gemArray[x, y] == null)
		{
			return false;
		}
		Tile tile = gemArray[x, y].GetComponent<Tile>();
		return tile != null && tile.Type == type;
	}

	Tile.TileType RandomType()
	{
		int sum = 0;
		foreach (int rate in m_dropRates)
		{
			sum += rate;
		}
		int roll = UnityEngine.Random.Range(0, sum);
		for (int i = 0; i < m_dropRates.Length; i++)
		{
			if (roll < m_dropRates[i])
			{
				return DROP_TYPES[i];
			}
			roll -= m_dropRates[i];
		}
		return DROP_TYPES[0];
	}

	static GameObject Pick(GameObject[] list, int index)
	{
		return (list != null && index >= 0 && index < list.Length) ? list[index] : null;
	}
}
