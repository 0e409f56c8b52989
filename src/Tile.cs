/*
 * Holds one board cell's grid position, colour type, power, lock count and state flags, and
 * combines them into the board rules. CanBeMovedByUser needs all of the following: no running
 * tween, a movable type, the tile enabled, not in transition and unlocked. Awake gives each tile a
 * hidden selection marker that SetAsSelected toggles, and GetState copies the tile into a
 * PowerCellState.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Tile : MonoBehaviour 
{
	/// <summary>
	/// Special ability a gem carries next to its colour type. GetState writes it out as an int, so
	/// these numeric values are what a state snapshot holds.
	/// </summary>
	public enum TilePower
	{
		kEmpty		= 0,
		kPower		= 1,
		kHorizontal	= 2,
		kVertical	= 3,
		kStar		= 4,
		kBomb		= 5,
		kHyper		= 6,
		kBombChild	= 7,
		kBombChildBigger = 8,
		kHeal		= 9,
		kStasis		= 10,
		kEncrypt	= 11,
	}
	
	/// <summary>
	/// kPink and kHealing share the value 5, so a tile set to either one compares equal to both.
	/// </summary>
	public enum TileType
	{
		kNone		= -1,
		kRed		= 0,
		kBlue		= 1,
		kGreen		= 2,
		kYellow		= 3,
		kPurple 	= 4,
		kPink		= 5,
		kHealing	= 5,
		kHyper		= 6,
		kBlocker	= 7,
		kEmpty		= 8,
		kStasis		= 9,
		kEncrypt	= 10,
		kZombie		= 11,
		kReserved1	= 12,
		kReserved2	= 13,
		kReserved3	= 14,
		kAllBlockers	= 15

	}
	
	/// <summary>
	/// Bit values, so several burst kinds can be combined with | into gemBurstType and tested with
	/// &amp;.
	/// </summary>
	public enum BurstType 
	{
		None = 0x0,
		Match = 1 << 0,
		Hyper = 1 << 1,
		Bomb = 1 << 2,
		Line = 1 << 3,
		BurstTypeA = 1 << 4,
		BurstTypeB = 1 << 5,
		BurstTypeC = 1 << 6,
		BurstTypeD = 1 << 7
	}
	
	/// <summary>
	/// Upper bound that the lockCount setter clamps to.
	/// </summary>
	public const int MAX_LOCK = 5;
	
	public Vector2 _moveDirection = Vector2.zero;
	
	public int _x = 0;
	public int _y = 0;
	
	public TileType _tileType = TileType.kRed;
	public TilePower _power = TilePower.kEmpty;
	public bool inTransition = false;
	[SerializeField]
	private int _lockCount = 0;
	public bool _replaceNewGem = false;
	private bool _willAttackAll = false;
	
	private GameObject selectorGameObject;
	
	public BurstType gemBurstType = BurstType.None;
	
	/// <summary>
	/// IsEnabled is not set here and stays false, so CanBeMovedByUser returns false until
	/// SetGemEnabled(true) runs.
	/// </summary>
	private Tile()
	{
		ExtraActionDone = false;
		CreateEmptyGem = true;
		IsFalling = false;
		GemTweener = null;
		
		Moved = false;
		InTransition = false;
		ReplaceWithNewGem = false;
	}

	public int X
	{
		get
		{
			return _x;	
		}	
		set
		{
			_x = value;	
		}
	}
	
	public int Y
	{
		get
		{
			return _y;	
		}	
		set
		{
			_y = value;	
		}
	}

	public TileType Type
	{
		get
		{
			return _tileType;	
		}	
		set
		{
			_tileType = value;	
		}
	}	
	
	public TilePower Power
	{
		get
		{
			return _power;	
		}	
		set
		{
			_power = value;	
		}
	}
	
	public bool ExtraActionDone {get; set;}
	
	public bool CreateEmptyGem {get; set;}
	
	public bool IsFalling {get; set;}
	
	public bool IsEmpty {
		get
		{
			return Type == TileType.kEmpty;	
		}
	}
	
	public Tweener GemTweener {get; set;}
	
	public int lockCount {
		get { return _lockCount; } 
		// Out-of-range values are clamped rather than rejected: setting 7 stores 5, and setting -2
		// stores 0.
		set { _lockCount = Mathf.Clamp(value, 0, MAX_LOCK); } 
	}
	
	public bool IsLocked()
	{
		return (lockCount != 0);
	}
	
	public bool WillAttackAll {
		get{
			return _willAttackAll;	
		} set {
			_willAttackAll = value;	
		}
	}
	
	public void DebugPrint()
	{
		D.Log(string.Format("Tile:{0},{1}|{2}|{3}", _x, _y, _tileType, _power));	
	}
	
	public bool IsAdjacent (GameObject testee)
	{
		Tile otherCell = testee.GetComponent<Tile>();
		if(otherCell && IsAdjacent(otherCell)) return true;
		
		return false;
	}
			
	/// <summary>
	/// True only for the four orthogonal neighbours. For this tile at (2,3), a tile at (3,3) gives
	/// diffs (-1,0) and is adjacent, while (3,4) is diagonal and the same cell gives (0,0), so
	/// neither is adjacent.
	/// </summary>
	public bool IsAdjacent(Tile testee)
	{	
		bool isAdjacent = false;
		int diffX = X - testee.X;
		int diffY = Y - testee.Y;
		if(((Mathf.Abs(diffX) == 1) && (Mathf.Abs(diffY) == 0) 
			|| ((Mathf.Abs(diffX) == 0) && (Mathf.Abs(diffY) == 1))))
		{
			isAdjacent = true;
		}
		
		return isAdjacent;
	}
	
	public void SetIndices(int x, int y)
	{
		_x = x;	
		_y = y;
	}
	
	/// <summary>
	/// Checks cells in list order and stops at the first decision. A cell of another type returns
	/// false, and a same-type cell within one step on one axis returns true, its own position
	/// included. An empty list returns false.
	/// </summary>
	public bool IsTilesAdjacent(List<GameObject> cells)
	{
		foreach(var tileObject in cells)
		{
			Tile testTile = tileObject.GetComponent<Tile>();
			if(testTile._tileType != _tileType)
			{
				return false;	
			}
				
			int xDiff = System.Math.Abs(testTile._x - _x);
			int yDiff = System.Math.Abs(testTile._y - _y);
			if(xDiff <= 1 && yDiff == 0) return true;
			if(yDiff <= 1 && xDiff == 0) return true;
		}
		return false;	
	}
	
	void Awake()
	{
		// Each tile creates its own selection marker as a child, centred on the tile and hidden
		// until SetAsSelected shows it.
		selectorGameObject = Instantiate (Resources.Load ("Puzzle/select_gem")) as GameObject;	
		if (selectorGameObject != null)
		{
			selectorGameObject.transform.parent = transform;	
			selectorGameObject.transform.localPosition = new Vector3(0,0,0);
			selectorGameObject.SetActive(false);
		}
	}
	
	public void SetAsSelected(bool isSelected)
	{
		if (selectorGameObject != null)
		{
			selectorGameObject.SetActive(isSelected);
		}	
	}
	
	public bool IsSameColor(Tile tile)
	{
		if (tile.Type == Type)
		{
			return true;	
		}
		
		return false;
	}
	
	/// <summary>
	/// A tile counts as animating only while GemTweener holds a tween that has not completed; a
	/// null or finished tween gives false.
	/// </summary>
	public bool IsAnimating()
	{
		if (GemTweener == null)
		{
			return false;	
		}
		if (GemTweener.isComplete)
		{
			return false;	
		}
		
		return true;
	}
	
	public bool CanBeMovedByUser()
	{
		return 
			!IsAnimating() && 
			IsMovableType() && 
			IsEnabled && 
			!InTransition &&
			!IsLocked();
	}
	
	/// <summary>
	/// Unlike IsMatchable, this lets empty and hyper-type tiles move although they can't match,
	/// while stasis-type tiles can match but not move.
	/// </summary>
	public bool IsMovableType()
	{
		return 
			Type != TileType.kNone &&
			Type != TileType.kBlocker &&
			Type != TileType.kEncrypt &&
			Type != TileType.kStasis &&
			Type != TileType.kZombie &&
			Power != TilePower.kStasis;
	}
	
	public bool IsMatchable()
	{
		return (Type != TileType.kNone &&
			Type != TileType.kEmpty &&
			Type != TileType.kBlocker &&
			Type != TileType.kEncrypt &&
			Type != TileType.kZombie &&
			Power != TilePower.kBombChild &&
			Power != TilePower.kBombChildBigger &&
			Type != TileType.kHyper);
	}
	
	public void SetGemEnabled(bool isEnabled)
	{
		SetGemEnabled(isEnabled, true);
	}
	
	/// <summary>
	/// Both the 3D and the 2D collider are toggled so input stops reaching a disabled tile. When
	/// darkening is asked for, the sprite is tinted half grey while disabled and reset to white
	/// when enabled.
	/// </summary>
	public void SetGemEnabled(bool isEnabled, bool isGemsDarkened)
	{
		if(gameObject.collider != null)
		{
			gameObject.collider.enabled = isEnabled;
		}
		if(gameObject.collider2D != null)
		{
			gameObject.collider2D.enabled = isEnabled;
		}
		if(isGemsDarkened)
		{
			SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
			if(sr)
			{
				if(isEnabled){
					sr.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				}
				else{
					sr.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
				}
			}
		}
		IsEnabled = isEnabled;	
	}
	
	public bool Moved { get; set; } 
	public bool InTransition { get{ return inTransition;} set {inTransition = value;}}
	public bool ReplaceWithNewGem { get{ return _replaceNewGem;} set {_replaceNewGem = value;}}
	public bool IsEnabled { get; set; }

	public override string ToString ()
	{
		return string.Format("X:{0} Y:{1}", X, Y);
	}


	public PowerCellState GetState() {
		// Copies position, type, power and lock count as plain ints.
		return new PowerCellState(X, Y, (int)Type, (int)Power, lockCount);
	}
}
