/*
 * Represents one gem cell of the puzzle board: its grid position, color type, special power, and
 * state flags that other board code reads and sets. The match scans walk the cells array toward
 * higher x or y indices and report a run only when at least three same-typed tiles follow this
 * one. The adjacency helpers compare grid indices, not world positions. At Start each tile creates
 * a hidden selector child that SetAsSelected shows, and SetGemEnabled switches the colliders and
 * optional darkening used to lock tiles.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;

public class Tile : MonoBehaviour
{
    public int _baseDamage;
    public int _x;
    public int _y;
    
    public TileType _tileType;
    public TilePower _power;

    public bool _isHealing;

    public bool inTransition;

    private bool _willAttackAll;

    public Vector2 _moveDirection = Vector2.zero;

    private GameObject selectorGameObject;

    /// <summary>
    /// Unity creates components itself; this constructor only gives the auto-properties their
    /// starting values, such as CreateEmptyGem being true and every movement flag false.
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

    public int BaseDamage
    {
        get { return _baseDamage; }
        set { _baseDamage = value; }
    }

    public int X
    {
        get { return _x; }
        set { _x = value; }
    }

    public int Y
    {
        get { return _y; }
        set { _y = value; }
    }

    public TileType Type
    {
        get { return _tileType; }
        set { _tileType = value; }
    }

    public TilePower Power
    {
        get { return _power; }
        set { _power = value; }
    }

    public bool IsHealing
    {
        get { return _isHealing; }
        set { _isHealing = value; }
    }

    public bool ExtraActionDone { get; set; }

    public bool CreateEmptyGem { get; set; }

    public bool IsFalling { get; set; }

    /// <summary>
    /// Only the kEmpty type counts as empty; the power is not checked.
    /// </summary>
    public bool IsEmpty {
        get {
            return Type == TileType.kEmpty;
        }
    }

    public Tweener GemTweener { get; set; }

    public bool WillAttackAll {
        get { return _willAttackAll; }
        set { _willAttackAll = value; }
    }

    public void DebugPrint()
    {
        D.Log("Tile:" + _x + "," + _y + "|" + _tileType + "|" + _power, false);
    }

    public bool IsAdjacent(GameObject testee)
    {
        Tile tileTestee = testee.GetComponent<Tile>();
        // An object without a Tile is never adjacent.
        if (tileTestee)
        {
            return IsAdjacent(tileTestee);
        }
        else 
        {
            return false;
        }
    }

    public bool IsAdjacent(Tile testee)
    {
        bool result = false;

        int xDistance = X - testee.X;
        int yDistance = Y - testee.Y;

        // Exactly one step along a single axis counts: (2,3) and (3,3) are adjacent, while a
        // diagonal neighbour such as (3,4), or the same cell, is not.
        if (Mathf.Abs(xDistance) == 1 && Mathf.Abs(yDistance) == 0 || Mathf.Abs(xDistance) == 0 && Mathf.Abs(yDistance) == 1)
        {
            result = true;
        }

        return result;
    }

    public void SetIndices(int x, int y) {
        _x = x;
        _y = y;
    }

    /// <summary>
    /// Returns the same-typed tiles that follow this one along its row, stopping at the array edge,
    /// a null cell, an empty tile or a different type; this tile itself is not included.
    /// </summary>
    public ArrayList GetHorizontalMatches(ref GameObject[,] cells)
    {
        ArrayList result = new ArrayList();
        int matchingTilesNumber = 0;

        // GetUpperBound returns the last valid index, so the scan runs up to and including it.
        for (int i = _x + 1; i <= cells.GetUpperBound(0); i++)
        {
            if (cells[i, _y] == null) break;
            if (cells[i, _y].GetComponent<Tile>()._tileType == TileType.kEmpty) break;
            if (cells[i, _y].GetComponent<Tile>()._tileType != _tileType) break;
                   
            result.Add(cells[i, _y]);
            matchingTilesNumber++;
            
        }

        // Fewer than three followers count as no match: a red tile at x=0 with red tiles at x=1
        // and x=2 gets an empty list, while a third red at x=3 keeps all three.
        if (matchingTilesNumber <= 2)
        {
            result.Clear();
        }

        return result;
    }

    /// <summary>
    /// Same scan as GetHorizontalMatches, but along the column toward higher y.
    /// </summary>
    public ArrayList GetVerticalMatches(ref GameObject[,] cells)
    {
        ArrayList result = new ArrayList();
        int matchingTilesNumber = 0;

        // As in the horizontal scan, the last row is checked because the comparison with
        // GetUpperBound is inclusive.
        for (int i = _y + 1; i <= cells.GetUpperBound(1); i++)
        {
            if (cells[_x, i] == null) break;
            if (cells[_x, i].GetComponent<Tile>()._tileType == TileType.kEmpty) break;
            if (cells[_x, i].GetComponent<Tile>()._tileType != _tileType) break;
            
            result.Add(cells[_x, i]);
            matchingTilesNumber++;
            
        }

        // The same threshold applies: at least three following tiles must match.
        if (matchingTilesNumber <= 2)
        {
            result.Clear();
        }

        return result;
 
    }

    /// <summary>
    /// Returns the smallest x distance and the smallest y distance to any tile in the list, each
    /// taken on its own, so the two can come from different tiles; an empty list gives (100, 100).
    /// </summary>
    public Vector2 GetDistanceOfMatch(ref ArrayList cells) {
        int leastX = 100; // intentionally large
        int leastY = 100;

        foreach (GameObject clump in cells) {
            int distanceX = Mathf.Abs(clump.GetComponent<Tile>()._x - _x);
            int distanceY = Mathf.Abs(clump.GetComponent<Tile>()._y - _y);

            if (distanceX < leastX) leastX = distanceX;
            if (distanceY < leastY) leastY = distanceY;

        }

        return new Vector2(leastX, leastY);
    }

    /// <summary>
    /// Checks the list in order, and a tile of another type ends the scan with false even if a
    /// later tile would qualify.
    /// </summary>
    public bool IsTilesAdjacent(System.Collections.Generic.List<GameObject> cells) {
        int leastX = 100; // intentionally large
        int leastY = 100;

        foreach (GameObject clump in cells) {
            Tile ct = clump.GetComponent<Tile>();
            if (ct._tileType != _tileType) {
                return false;
            }
            
            int distanceX = System.Math.Abs(ct._x - _x);
            int distanceY = System.Math.Abs(ct._y - _y);

            // A distance of zero also passes, so a listed tile at this tile's own position counts
            // as adjacent.
            if (distanceX <= 1 && distanceY == 0) {
                return true;
            }

            if (distanceY <= 1 && distanceX == 0) {
                return true;
            }
        }
        return false;
    }

#region selectors
    void Start() {
        //load the artwork for the selector onto the screen
        //at start its set to invisible, but its a child of the scene and in the scene
        //when the tile color needs to be highlighted in any way, we make it visible
        //so basically our highlight color is white
        selectorGameObject = Instantiate(Resources.Load( "Puzzle/select_gem" )) as GameObject;
		// The selector sits at the tile's local origin and stays hidden until SetAsSelected(true).
		if ( selectorGameObject != null ) {
            selectorGameObject.transform.parent = transform;
            selectorGameObject.transform.localPosition = new Vector3(0,0,0);
            selectorGameObject.SetActive(false);
        }
    }

    public void SetAsSelected(bool isSelected) {
        if (selectorGameObject != null) {
            selectorGameObject.SetActive(isSelected);
        }
    }

    /// <summary>
    /// Only the type is compared, so two tiles with different powers still count as the same color.
    /// </summary>
    public bool IsSameColor(Tile tile) {
        if (tile.Type == Type) {
            return true;
        }
        return false;
    }
#endregion

    /// <summary>
    /// A tile with no tweener, or with a finished one, is not animating.
    /// </summary>
    public bool IsAnimating() {
        if ( GemTweener == null ) {
            return false;
        }
        return !GemTweener.isComplete;
    }

    public void SetGemEnabled(bool isEnabled) {
        // The single-argument form also darkens a disabled gem.
        SetGemEnabled(isEnabled, true);
    }

    public void SetGemEnabled(bool isEnabled, bool isGemsDarkened) {
        // Both the 3D and the 2D collider are switched, so neither stays active on a disabled gem.
        if ( gameObject.collider != null ) {
            gameObject.collider.enabled = isEnabled;
        }
        if ( gameObject.collider2D != null ) {
            gameObject.collider2D.enabled = isEnabled;
        }

        // With darkening on, a disabled gem is drawn at half brightness and an enabled one at full
        // white; with it off, the sprite color is left unchanged, which is how the tutorial locks
        // gems without dimming them.
        if (isGemsDarkened) {
            SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
            if (sr) {
                if (isEnabled) {
                    sr.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                }
                else {
                    sr.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
                }
            }
        }
        
        // IsEnabled records the last requested state even when the tile has no collider or sprite.
        IsEnabled = isEnabled;
    }

    public bool Moved { get; set; }

    public bool InTransition {
        get { return inTransition; }
        set { inTransition = value; }
    }

    public bool ReplaceWithNewGem {
        get;
        set;
    }

    public bool IsEnabled {
        get;
        set;
    }

    public override string ToString() {
        return string.Format("X:{0} Y:{1}", X, Y);
    }

    public enum TilePower
    {
        kEmpty=0,
        kPower=1,
        kHorizontal=2,
        kVertical = 3,
        kStar = 4,
        kBomb = 5,
        kHyper = 6,
        kBombChild = 7,
        kBombChildBigger = 8,
        kHeal = 9,

    }

    /// <summary>
    /// kPink and kHealing share the value 5, so a tile of either type compares equal to both.
    /// </summary>
    public enum TileType
    {
        kRed = 0,
        kBlue = 1,
        kGreen = 2,
        kYellow = 3,
        kPurple = 4,
        kPink = 5,
        kHealing = 5,
        kHyper=6,
        kBlocker=7,
        kEmpty=8
    }
}
