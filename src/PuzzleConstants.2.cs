/*
 * Holds puzzle timings, easings, flags and colors as one scene component, reached through a static
 * instance found lazily. Some fields are wrapped by properties, and damage label colors are picked
 * by tile type, falling back to white.
 */
using UnityEngine;
using Holoville.HOTween;

public class PuzzleConstants : MonoBehaviour {
  
  public float _swapSpeed = 0.25f;
  public float _idleTimeBeforeAttack = 0.5f;
  public float _headButtAttackSpeed = 0.25f;
  public float _headButtReturnSpeed = 0.5f;
  public float _gemDropSpeed = 0.25f;
  public float _mobAttackAnimSpeed;
  
  public bool _useFakeData = false;

  public bool _useHeadButt = false;

  public EaseType _headButtAttackEasing;
  public EaseType _headButtReturnEasing;
  public EaseType _gemDropEasing;
  
  public int defaultChar = 0;
  public bool ShowDebug = false;
  
  public float damageLabelInterval = 0.5f;
  
  /// <summary>
  /// Indexed by a tile type's integer value; the last entry's 0–255 components are divided by 255
  /// into Unity's 0–1 range.
  /// </summary>
  public Color[] DamageLabelColor = new Color[]{Color.red, Color.blue, Color.green, Color.yellow, new Color(168f/255f, 37f/255f, 234f/255f)};
  
  public Color DamageToPlayerColor = Color.red;
  public Color HealToPlayerColor = Color.green;
  
  public float GemBurstTime = 0.6f;
  
  private static PuzzleConstants _instance = null;
  public static PuzzleConstants Instance
  {
    get { 
      // The scene is searched on first access; if none is found, null is returned and the search
      // repeats next time.
      if (_instance == null) {
        _instance =  FindObjectOfType(typeof(PuzzleConstants)) as PuzzleConstants; 
      } 
      return _instance; 
    }
  }
  
  public float MobAttakAnimSpeed {
    get {return _mobAttackAnimSpeed;}
    set {_mobAttackAnimSpeed = value;}
  }

  public bool UseFakeData {
    get {return _useFakeData;}
    set {_useFakeData = value;}
  }

  public float SwapSpeed {
    get {return _swapSpeed;}
    set {_swapSpeed = value;}
  }

  public float IdleTimeBeforeAttack {
    get {return _idleTimeBeforeAttack;}
    set {_idleTimeBeforeAttack = value;}
  }
  
  public Color GetDamageLabelColor(Tile.TileType type) {
    // GetUpperBound(0) is the last index, 4 for the five default colors, so a type cast to 5
    // returns white.
    if ((int)type > DamageLabelColor.GetUpperBound(0)) {
      return Color.white;
    }
    return DamageLabelColor[(int)type];
  }
}
