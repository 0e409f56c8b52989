/*
 * Finds the moves on the battle board: every swap of two neighbouring gems that lines up three or
 * more gems of one colour (or moves a hyper gem, which matches any colour). The moves are ranked by
 * how many gems they burst (SortByAP). While the timer is on and the player has not moved for
 * HINT_DELAY seconds, the best move's two gems pulse; a reset drops the moves found so far.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzzleHint : MonoBehaviour
{
	/// <summary>One possible move: the two gems to swap, the colour matched and the gems it bursts.</summary>
	public class AttackTypeAndPower
	{
		public Tile.TileType attackType;
		public int attackPower;
		public Tile first;
		public Tile second;
	}

	const float HINT_DELAY = 5f;
	const float PULSE_SPEED = 6f;
	const float PULSE_SCALE = 0.1f;

	private PuzzleMain m_puzzle;
	private List<AttackTypeAndPower> m_matches = new List<AttackTypeAndPower>();
	private bool m_timerEnabled;
	private float m_idleTime;
	private AttackTypeAndPower m_shown;
	private Vector3[] m_shownScales = new Vector3[2];

	public bool TimerEnabled
	{
		set
		{
			m_timerEnabled = value;
			m_idleTime = 0f;
			if (!value)
			{
				DisplayMatchHint(false);
			}
		}
	}

	/// <summary>Setting it true forgets the moves found and hides the hint; they are searched again when needed.</summary>
	public bool MResetHint
	{
		set
		{
			if (value)
			{
				DisplayMatchHint(false);
				m_matches.Clear();
				m_idleTime = 0f;
			}
		}
	}

	void Awake()
	{
		m_puzzle = GetComponent<PuzzleMain>();
	}

	void OnDisable()
	{
		DisplayMatchHint(false);
	}

	public bool DoMatchesExist()
	{
		return m_matches.Count > 0;
	}

	public void FindPotentialMatchGroups()
	{
		DisplayMatchHint(false);
		m_matches.Clear();
		GameObject[,] board = (m_puzzle != null) ? m_puzzle.BoardGems : null;
		if (board == null)
		{
			return;
		}
		for (int x = 0; x <= board.GetUpperBound(0); x++)
		{
			for (int y = 0; y <= board.GetUpperBound(1); y++)
			{
				TrySwap(board, x, y, x + 1, y);
				TrySwap(board, x, y, x, y + 1);
			}
		}
		m_matches.Sort(new SortByAP());
	}

	public void DisplayMatchHint(bool show)
	{
		if (m_shown != null)
		{
			Restore(m_shown.first, m_shownScales[0]);
			Restore(m_shown.second, m_shownScales[1]);
			m_shown = null;
		}
		if (show && m_matches.Count > 0 && m_matches[0].first != null && m_matches[0].second != null)
		{
			m_shown = m_matches[0];
			m_shownScales[0] = m_shown.first.transform.localScale;
			m_shownScales[1] = m_shown.second.transform.localScale;
		}
	}

	void Update()
	{
		if (m_shown != null)
		{
			if (m_shown.first == null || m_shown.second == null)
			{
				DisplayMatchHint(false);
				return;
			}
			float pulse = 1f + PULSE_SCALE * Mathf.Abs(Mathf.Sin(Time.time * PULSE_SPEED));
			m_shown.first.transform.localScale = m_shownScales[0] * pulse;
			m_shown.second.transform.localScale = m_shownScales[1] * pulse;
		}
		else if (m_timerEnabled)
		{
			m_idleTime += Time.deltaTime;
			if (m_idleTime >= HINT_DELAY)
			{
				if (m_matches.Count == 0)
				{
					FindPotentialMatchGroups();
				}
				DisplayMatchHint(true);
				m_idleTime = 0f;
			}
		}
	}

	static void Restore(Tile tile, Vector3 scale)
	{
		if (tile != null)
		{
			tile.transform.localScale = scale;
		}
	}

	void TrySwap(GameObject[,] board, int x1, int y1, int x2, int y2)
	{
		Tile a = TileAt(board, x1, y1);
		Tile b = TileAt(board, x2, y2);
		if (a == null || b == null || !a.IsMovableType() || !b.IsMovableType() || a.IsLocked() || b.IsLocked())
		{
			return;
		}
		int power = 0;
		Tile.TileType type = a.Type;
		if (a.Type == Tile.TileType.kHyper || b.Type == Tile.TileType.kHyper)
		{
			power = 3;
			type = (a.Type == Tile.TileType.kHyper) ? b.Type : a.Type;
		}
		else
		{
			// After the swap, b's gem sits at (x1, y1) and a's at (x2, y2).
			int atFirst = LineAt(board, x1, y1, b, x2, y2, a);
			int atSecond = LineAt(board, x2, y2, a, x1, y1, b);
			power = atFirst + atSecond;
			type = (atFirst >= atSecond) ? b.Type : a.Type;
		}
		if (power > 0)
		{
			m_matches.Add(new AttackTypeAndPower { attackType = type, attackPower = power, first = a, second = b });
		}
	}

	/// <summary>
	/// The gems that would burst with <paramref name="placed"/> at (x, y), counting the longer of its
	/// row and column when it reaches three, else 0. (ox, oy) is the other swapped cell, now holding
	/// <paramref name="other"/>.
	/// </summary>
	static int LineAt(GameObject[,] board, int x, int y, Tile placed, int ox, int oy, Tile other)
	{
		if (!placed.IsMatchable())
		{
			return 0;
		}
		int row = 1 + Run(board, x, y, -1, 0, placed, ox, oy, other) + Run(board, x, y, 1, 0, placed, ox, oy, other);
		int column = 1 + Run(board, x, y, 0, -1, placed, ox, oy, other) + Run(board, x, y, 0, 1, placed, ox, oy, other);
		int best = Mathf.Max(row, column);
		return (best >= 3) ? best : 0;
	}

	static int Run(GameObject[,] board, int x, int y, int dx, int dy, Tile placed, int ox, int oy, Tile other)
	{
		int count = 0;
		for (int cx = x + dx, cy = y + dy; ; cx += dx, cy += dy)
		{
			Tile t = (cx == ox && cy == oy) ? other : TileAt(board, cx, cy);
			if (t == null || !t.IsMatchable() || !t.IsSameColor(placed))
			{
				return count;
			}
			count++;
		}
	}

	static Tile TileAt(GameObject[,] board, int x, int y)
	{
		if (x < 0 || y < 0 || x > board.GetUpperBound(0) || y > board.GetUpperBound(1) || board[x, y] == null)
		{
			return null;
		}
		return board[x, y].GetComponent<Tile>();
	}
}
