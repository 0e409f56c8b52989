/*
 * Holds tuning values for puzzle animations, damage labels and test switches on one scene
 * component, reached through a shared instance found lazily on first use. The properties only read
 * and write the serialized fields, so changes made in the Inspector and from code affect the same
 * values.
 */
using UnityEngine;
using Holoville.HOTween;

public class PuzzleConstants : MonoBehaviour
{
	private static PuzzleConstants _instance;

	public static PuzzleConstants Instance
	{
	    get
	    {
	        if (_instance == null)
			{
	            _instance = FindObjectOfType(typeof(PuzzleConstants)) as PuzzleConstants;
	        }
	        return _instance;
	    }
	}
	
	public bool ShowDebugSubmenu = false, ShowDebug = true;
	
	public float _mobAttackAnimSpeed; // the speed of hit animation of monsters

	public bool _useFakeData = false;		// can use fake data for testing
	public bool _useHeadButt = false;
	
	[Header("Gem Animation")]
	public float _swapSpeed = 0.25f;
	public float _idleTimeBeforeAttack = 0.5f;
	
	[Header("HeadButt Animation")]
	public float _headButtAttackSpeed 	= 0.25f;
	public float _headButtReturnSpeed 	= 0.5f;
	public EaseType _headButtAttackEasing;
	public EaseType _headButtReturnEasing;
	
	[Header("Gem Fall Animation")]
	public float _gemDropSpeed = 0.25f;
	public EaseType _gemDropEasing;
	
	[Header("Damage Label")]
	public float damageLabelInterval = 0.5f;
	
	/// <summary>
	/// Indexed by tile type as an integer; the fifth entry is built from 0–255 components divided
	/// by 255 to get Unity's 0–1 range.
	/// </summary>
	public Color[] DamageLabelColor = new Color[]{Color.red, Color.blue, Color.green, Color.yellow, new Color(168/255f,37/255f,234/255f) };
	public Color DamageToPlayerColor = Color.red;
	public Color HealToPlayerColor = Color.green;
	
	[Header("Gem burst time")]
	public float GemBurstTime = 0.6f;
	
	public int defaultChar = 0;

	public float MobAttakAnimSpeed { get{ return _mobAttackAnimSpeed; } set {_mobAttackAnimSpeed = value;} }
	
	// for testing
	public bool UseFakeData
	{
		get
		{
			return _useFakeData;
		}
		set
		{
			_useFakeData = value;
		}
	}
 
	public float SwapSpeed
	{
		get
		{
			return _swapSpeed;
		}
		set
		{
			_swapSpeed = value;
		}
	}

	public float IdleTimeBeforeAttack
	{
		get
		{
			return _idleTimeBeforeAttack;
		}
		set
		{
			_idleTimeBeforeAttack = value;
		}
	}
	
	public Color GetDamageLabelColor(Tile.TileType type)
	{
		// GetUpperBound(0) is the last valid index, so with the default five colours it is 4: a
		// type whose value is 5 returns white rather than indexing past the end.
		if((int)type > DamageLabelColor.GetUpperBound(0))
			return Color.white;
		
		return DamageLabelColor[(int)type];
	}
}
