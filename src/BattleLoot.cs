/*
 * A dropped loot item on the battle screen. SetLoot picks and shows one of three sprite animations
 * by reward type and gives it an entrance of scaling, shaking and popping. Update then keeps it
 * idling with random replays and shakes. MoveLootToObject flies it along a curved path to an
 * interface object and then calls back. activeLoot is the shared state: it stays null for reward
 * types without a sprite, which leaves Update idle.
 */
using System;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class BattleLoot : MonoBehaviour 
{
	/// <summary>
	/// The callback handed to MoveLootToObject; it is called with HOTween's completion event.
	/// </summary>
	public delegate void OnMoveLootFinished( TweenEvent data );
	
	public UISpriteAnimation goldObject;
	public UISpriteAnimation darumaObject;
	public UISpriteAnimation materialObject;
	public MMasterLoot Loot { get; set; }
	private OnMoveLootFinished onMoveFinished = null;
	
	void Awake()
	{
		// All three sprites start hidden; SetLoot shows only the one that matches the reward.
		goldObject.gameObject.SetActive( false );
		darumaObject.gameObject.SetActive( false );
		materialObject.gameObject.SetActive( false );
	}

	// Use this for initialization
	void Start () 
	{
	}

	private double timeElapsed = 0.0;
	private double timeElapsedShake = 0.0;
	public uint unitIdThatDropped = 0;
    private GameObject activeLoot = null;
	
	// Update is called once per frame
	void Update() 
	{
        if (activeLoot == null)
        {
            return;
        }
            
        timeElapsed += Time.deltaTime;
        timeElapsedShake += Time.deltaTime;
        
        // A new generator is seeded from the current millisecond on every frame.
        System.Random random = new System.Random(DateTime.Now.Millisecond);
        int rndNum = 0;

        // Once the sprite has stopped and more than 2 s have passed, there is a 26 in 101 chance
        // (0–25 out of 0–100) to replay it, and the timer restarts either way.
        if (activeLoot.GetComponent<UISpriteAnimation>() != null
            && !activeLoot.GetComponent<UISpriteAnimation>().isPlaying
            && timeElapsed > 2.0)
        {
            rndNum = random.Next(0, 101);
            if (rndNum <= 25)
            {
                activeLoot.GetComponent<UISpriteAnimation>().Reset();
            }

            timeElapsed = 0.0;
        }

        // Separately, every 2 s there is the same 26 in 101 chance of a new animation: non-gold
        // loot shakes, and gold passes no effects.
        if (timeElapsedShake > 2.0)
        {
            rndNum = random.Next(0, 101);
            if (rndNum <= 25)
            {
                if (activeLoot.name == "goldAnimation")
                {
                    LootAnimate(activeLoot, false, false, false);
                }
                else
                {
                    LootAnimate(activeLoot, false, true, false);
                }
            }

            timeElapsedShake = 0.0;
        }
	}

	public void SetLoot( MMasterLoot loot ) {
		Loot = loot;
		
		// Reward types 2, 3 and 4 choose materials, daruma and gold. Each is scaled up and popped
		// on entry, and gold is not shaken. Other types show nothing and leave activeLoot null.
		switch( Loot.RewardType ){
		case 2: // materials
            activeLoot = this.materialObject.gameObject;
            activeLoot.SetActive(true);
			LootAnimate(this.materialObject.gameObject,true,true,true);
			break;
		case 3: // daruma
			activeLoot = this.darumaObject.gameObject;
            activeLoot.SetActive(true);
			LootAnimate(this.darumaObject.gameObject,true,true,true);
			break;
		case 4:
            activeLoot = this.goldObject.gameObject;
			this.goldObject.gameObject.SetActive( true );
			LootAnimate( this.goldObject.gameObject, true, false, true );
			break;
		case 5:
			break;
		}
	}
    
    public void SetDarumaIcon( int rarity )
    {
        string[] icons = new string[]{ "daruma_red",
                                       "daruma_bronze",
                                       "daruma_silver",
                                       "daruma_gold",
                                       "daruma_rainbow"};

        // Rarity 1 to 5 maps to index 0 to 4, so rarity 3 picks daruma_silver. Any other rarity
        // leaves the sprites unchanged.
        int index = rarity - 1;
        
        if ( rarity < 1 || rarity > icons.Length )
        {
            //if the rarity does not correspond to the icons... don't process
            return;
        }
        
        // Includes inactive children, so the icon is set even while the daruma is hidden.
        var array = darumaObject.gameObject.GetComponentsInChildren<UISprite>( true );
        foreach (var child in array) 
        {
            child.spriteName = icons[index];
        }
    }
	
	public void MoveLootToObject( GameObject destinationObject, OnMoveLootFinished onMoveLootFinished ) 
	{
        this.onMoveFinished = onMoveLootFinished;

        // The destination's world position goes to screen space through the child named Camera
        // under the destination's root, then back to world space through Camera.main. That Camera
        // child must exist.
        var destinationPos  = destinationObject.transform.position;
        var relPosObj = destinationObject.transform.root.FindChild("Camera");
        var cameraPos = relPosObj.GetComponent<Camera>().WorldToScreenPoint(destinationPos);
        var toPos           =  Camera.main.ScreenToWorldPoint(cameraPos);
        
		// Keeps this object's depth, so the flight stays in its own plane.
		toPos.z = this.transform.position.z;
		
        var distance = toPos - this.transform.position;
        var midPoint = this.transform.position + distance / 2;
        // The midpoint is pushed a further quarter of the x distance along x to bow the curve:
        // going from x 0 to x 4, it sits at 2 + 1 = 3.
        midPoint.x = midPoint.x + ((toPos.x - this.transform.position.x) / 4);

        var path    = new Vector3[] { this.transform.position, midPoint, toPos };
        var parms   = new TweenParms().Prop("position", new PlugVector3Path( path, EaseType.EaseInCubic, false, PathType.Curved ))
                                      .OnComplete(OnCompleteMove, this );
        // A 0.75 s flight with ease-in, so it starts slowly and speeds into the target. OnComplete
        // then calls the stored callback, which must not be null.
        HOTween.To(this.transform, 0.75f, parms);
    }

	private void OnCompleteMove(TweenEvent data) 
	{
        this.onMoveFinished(data);
    }
	
	/// <summary>
	/// Each flag adds its own HOTween sequence on the given object, and target values are read at
	/// call time. Scale doubles localScale and returns in 0.5 s. Shake tilts ±15° on z in four
	/// 0.025 s steps looped 5 times, 0.5 s in all. Pop rises 40 local units and comes back in 0.5
	/// s.
	/// </summary>
	private void LootAnimate(GameObject gameObject, bool scale, bool shake, bool pop)
	{
		if(scale)
		{
			Sequence scaleSequence = new Sequence();
			scaleSequence.Append(HOTween.To(gameObject.transform, 0.25f, new TweenParms().Prop("localScale",gameObject.transform.localScale * 2)));
			scaleSequence.Append(HOTween.To(gameObject.transform, 0.25f, new TweenParms().Prop("localScale",gameObject.transform.localScale )));
			scaleSequence.Play();
		}
		
		if( shake )
		{
			Sequence shakeSequence = new Sequence();
			shakeSequence.Append(HOTween.To(gameObject.transform, 0.025f, new TweenParms().Prop("localRotation",Quaternion.Euler( 0,0,15  ))));
			shakeSequence.Append(HOTween.To(gameObject.transform, 0.025f, new TweenParms().Prop("localRotation",Quaternion.Euler( 0,0,0 ))));
			shakeSequence.Append(HOTween.To(gameObject.transform, 0.025f, new TweenParms().Prop("localRotation",Quaternion.Euler( 0,0,-15 ))));
			shakeSequence.Append(HOTween.To(gameObject.transform, 0.025f, new TweenParms().Prop("localRotation",Quaternion.Euler( 0,0,0 ))));
			
			shakeSequence.loops = 5;
			shakeSequence.Play();
		} 
		
		if( pop )
		{
			Sequence popSequence = new Sequence();
			popSequence.Append(HOTween.To(gameObject.transform, 0.25f, new TweenParms().Prop("localPosition",gameObject.transform.localPosition + new Vector3( 0,40,0 ))));
			popSequence.Append(HOTween.To(gameObject.transform, 0.25f, new TweenParms().Prop("localPosition",gameObject.transform.localPosition )));
			popSequence.Play();
		}
	}
}
