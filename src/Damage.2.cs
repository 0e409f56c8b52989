/*
 * Carries one hit's amount, tile type and attack-all flag. The shorter constructors leave the
 * omitted fields at their defaults.
 */
using System;

public class Damage {
	private int _value;
	public int Value {
		get { return _value; }
		set { _value = value; }
	}

	private Tile.TileType _type;
	public Tile.TileType Type {
		get { return _type;  }
		set { _type = value;  }
	}

	private bool _isAttackingAll;
	public bool IsAttackingAll {
		get { return _isAttackingAll;  }
		set { _isAttackingAll = value;  }
	}

	public Damage(int val, bool isAttackingAll, Tile.TileType type) {
		this._value = val;
		this._isAttackingAll = isAttackingAll;
		this._type = type;
	}

	/// <summary>
	/// Type stays at the enum's default member.
	/// </summary>
	public Damage(int val, bool isAttackingAll) {
		this._value = val;
		this._isAttackingAll = isAttackingAll;
	}

	/// <summary>
	/// The attack-all flag stays false.
	/// </summary>
	public Damage(int val) {
		this._value = val;
	}
}
