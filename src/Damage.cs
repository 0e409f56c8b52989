/*
 * A plain value holder for a hit: an amount, whether it hits all targets, and a tile type. The
 * shorter constructors leave the type at the enum's default value and IsAttackingAll false.
 */
using UnityEngine;

public class Damage {
	int _value;
	bool _isAttackingAll;
	Tile.TileType _type;
	
	public Damage(int val, bool isAttackingAll, Tile.TileType type)
	{
		_value = val;
		_isAttackingAll = isAttackingAll;
		_type = type;
	}
	public Damage(int val, bool isAttackingAll)
	{
		_value = val;
		_isAttackingAll = isAttackingAll;
	}
	
	public Damage(int val)
	{
		_value = val;
	}
	public int Value {
		get {
			return _value;
		}
		set {
			_value = value;
		}
	}
	public Tile.TileType Type {
		get {
			return _type;
		}
		set {
			_type = value;
		}
	}
	public bool IsAttackingAll {
		get {
			return _isAttackingAll;
		}
		set {
			_isAttackingAll = value;
		}
	}
}
