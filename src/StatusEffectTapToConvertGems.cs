/*
 * Lets a skill turn one gem of a chosen type into a power gem. Init reads the target gem type and
 * the allowed powers from the skill subgroup. FindGemToConvert then either converts the currently
 * selected gem or asks the puzzle to call ConvertGem on the next tap. ConvertGem checks the gem
 * against the target type, clears an encrypt lock, plays particles, destroys the old gem and
 * starts a coroutine. After a delay the coroutine places the new gem, rechecks the board for
 * possible matches and removes this effect.
 */
using UnityEngine;

public class StatusEffectTapToConvertGems : StatusEffectBase
{
	#region static methods
	/// <summary>
	/// Applies the status to skills.
	/// This should be registered to SkillManager.ApplyStatusEffect delegate
	/// </summary>
	/// <param name="skillSubGroup">Skill sub group.</param>
	/// <param name="skillBase">Skill base.</param>
	/// <param name="skillData">Skill data.</param>
	public static void ApplyStatusToTypeID (MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		switch (targetType)
		{
			// Only board targets apply this effect. Other target types are ignored.
			case SkillManager.TargetType.enumTargetTypeBoard:
				// Affect the board
				skillBase.ApplyStatusEffectToBoard(skillData, skillSubGroup);
				break;
		}
	}
	#endregion
	
	#region variables
	public Tile.TileType _targetType;
	public Tile.TileType _resultType;
	public int _limit = 0;
	/// <summary>
	/// The candidate powers for the new gem, filled in Init from the subgroup's Others code. One of
	/// them is picked at random for each conversion.
	/// </summary>
	private System.Collections.Generic.List<Tile.TilePower> powerGemTypes = new System.Collections.Generic.List<Tile.TilePower>();
	#endregion

	#region implementation
	override public void Init()
	{
		base.Init();

		// The subgroup's affect target id sets which gem type a tap must hit.
		_targetType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.AffectTargetId);
		
		//the power to convert.
		switch (skillSubGroup.Others)
		{
		// These codes match the PowerGems enum at the end. Code 99 gives a gem with no power, and
		// an unknown code leaves the list empty.
		case 44: //blaster gems
			powerGemTypes.Add(Tile.TilePower.kBomb);
			break;
		case 45: //line gems
			powerGemTypes.Add(Tile.TilePower.kHorizontal);
			powerGemTypes.Add(Tile.TilePower.kVertical);
			break;
		case 46: //hyper
			powerGemTypes.Add(Tile.TilePower.kHyper);
			break;
		case 47: //blaster and line
			powerGemTypes.Add(Tile.TilePower.kBomb);
			powerGemTypes.Add(Tile.TilePower.kHorizontal);
			powerGemTypes.Add(Tile.TilePower.kVertical);
			break;
		case 48: //blaster and hyper
			powerGemTypes.Add(Tile.TilePower.kBomb);
			powerGemTypes.Add(Tile.TilePower.kHyper);
			break;
		case 49: //line and hyper
			powerGemTypes.Add(Tile.TilePower.kHorizontal);
			powerGemTypes.Add(Tile.TilePower.kVertical);
			powerGemTypes.Add(Tile.TilePower.kHyper);
			break;
		case 50: //random power gems
			powerGemTypes.Add(Tile.TilePower.kBomb);
			powerGemTypes.Add(Tile.TilePower.kHorizontal);
			powerGemTypes.Add(Tile.TilePower.kVertical);
			powerGemTypes.Add(Tile.TilePower.kHyper);
			break;	
		case 99:
			powerGemTypes.Add(Tile.TilePower.kEmpty);
			break;
		default: break;
		}
		
		//get limit
		_limit = TurnsLeft != 0 ? TurnsLeft : int.MaxValue;

		// The effect is registered with the caster even when FindGemToConvert then destroys it for
		// lack of a board or a target.
		SkillCaster.AddToTargetList(this);
		
		FindGemToConvert();
	}
	
	protected override void InitValidationLists ()
	{
		// Accepts all elements, the five colors, and stasis and encrypt gems.
		listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeStasis);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeEncrypt);
	}
	
	/// <summary>
	/// Finds the gem to convert.
	/// </summary>
	private void FindGemToConvert()
	{
		// Without a board there is nothing to convert, so the effect removes itself.
		if( puzzleAssignee == null )
		{
			Destroy( this );
			return;
		}

		//if there are no gems of the type to convert, destroy
		bool targetFound = false;
		// GetUpperBound gives the last valid index, which is why the loop bounds are inclusive.
		// The break ends only the inner loop.
		for( int i = 0; i <= puzzleAssignee.BoardGems.GetUpperBound( 0 ); i++ )
		{
			for( int j = 0; j <= puzzleAssignee.BoardGems.GetUpperBound( 1 ); j++ )
			{
				GameObject gem = puzzleAssignee.BoardGems[i, j];
				if(gem.GetComponent<Tile>()._tileType == _targetType)
				{
					targetFound = true;
					break;
				}
				
				//stasis gems are matched by power, not by type.
				if(gem.GetComponent<Tile>()._power == Tile.TilePower.kStasis && _targetType == Tile.TileType.kStasis)
				{
					targetFound = true;
					break;
				}
			}
		}
		
		// If no gem on the board can ever match, the effect ends at once instead of waiting for a
		// tap.
		if( !targetFound )
		{
			Destroy( this );
			return;
		}

		bool gemConverted = false;
		
		//if a gem is already selected, and its the correct gem type, convert it and stop execution
		GameObject g = puzzleAssignee.GetSelectedGem();
		// A gem that is already selected is tried first. If ConvertGem rejects it, the puzzle is
		// asked to convert on the next tap instead.
		if( g != null )
		{
			Tile t = g.GetComponent<Tile>();
			if( t != null && ConvertGem( g ) )
				gemConverted = true;
		}
		
		if( !gemConverted )
			puzzleAssignee.ConvertGemOnNextTap( this );
	}
	
	public bool ConvertGem( GameObject target )
	{
		if( target.GetComponent<Tile>() == null )
		{
			D.Warn("GameObject tapped is not a Tile but it's trying to convert Gem.");
			return false;
		}

		// A gem of another type is rejected, except for a stasis target. A stasis target is
		// checked by the gem's power on the next line instead.
		if( target.GetComponent<Tile>()._tileType != _targetType && _targetType != Tile.TileType.kStasis )
			return false;

		if( target.GetComponent<Tile>()._power != Tile.TilePower.kStasis && _targetType == Tile.TileType.kStasis )
			return false;
		
		//cache tile preface then destroy
		Tile src = target.GetComponent<Tile>();
		// The type is read before any encrypt lock is removed, so the particles and the new gem
		// use the tapped gem's original type.
		Tile.TileType srcType = src.Type;

		// An encrypt gem is first swapped for an empty gem, and that replacement becomes the
		// object destroyed below.
		if( src.Type == Tile.TileType.kEncrypt )
		{
			GameObject t = RemoveEncryptLock( src );
			if( t != null )
				target = t;
		}

		//show particles
		GameObject encryptParticle = BattlePrefabsManager.Instance._particleGemOutEffect[(int)src.Type];
		if( encryptParticle != null ) Instantiate( encryptParticle, target.transform.position, target.transform.rotation);
		
		GameObject gemParticle = BattlePrefabsManager.Instance._particleGemInEffect[(int)srcType];
		if( gemParticle != null ) Instantiate( gemParticle, target.transform.position, target.transform.rotation);

		/*Destroy target and put new gem at same position*/
		//start coroutine to continue execution on next update cycle

		if( powerGemTypes.Count >= 0 )
		{
			// Random.Range with int arguments excludes the upper bound. For example, with two
			// powers it returns 0 or 1.
			int i = Random.Range(0, powerGemTypes.Count);
			Tile.TilePower power = powerGemTypes[i];

			// A hyper power forces the hyper tile type, and any other power keeps the source type.
			// The new gem appears 0.8 seconds later.
			StartCoroutine( ShowNewGems( target.transform.position, src._x, src._y, power == Tile.TilePower.kHyper ? Tile.TileType.kHyper : srcType, power, 0.8f ) );
			// The old gem is destroyed right away, but its board cell is refilled only when the
			// coroutine resumes.
			Destroy( target );
		}
		
		return true;
	}
	
	private System.Collections.IEnumerator ShowNewGems (Vector3 position, int x, int y, Tile.TileType type, Tile.TilePower power, float waitTime)
	{					
		yield return new WaitForSeconds(waitTime);
		
		// Hacky solution to prevent encrypt gem becoming encrypt gem again.
		if (type == Tile.TileType.kEncrypt)
			type = (Tile.TileType)Random.Range(1, 5);

		D.Log("Converting Gems!\nTile Type: " + type + " | Power: " + power);

		// If there is no gem factory, the board cell is left as it is.
		if( null != GemFactory.instance )
		{
			Tile t = GemFactory.instance.InstantiateNewGem( position, x, y, type, power, 0 );
			puzzleAssignee.BoardGems[x,y] = t.gameObject;
		}

		PuzzleHint puzzleHint = puzzleAssignee.GetComponent<PuzzleHint>();
		if (puzzleHint != null)
		{
			puzzleHint.FindPotentialMatchGroups();
			// After the new gem is placed, the board is reset when no match is possible.
			if(!puzzleHint.DoMatchesExist())
			{
				puzzleAssignee.ResetBoard(true, false);	
			}
		}

		// The effect ends after a single conversion.
		Destroy(this);
	}
	
	/// <summary>
	/// Removes the encrypt lock.
	/// </summary>
	/// <returns>gem that was created to replace the encrypt lock. Otherwise, null.</returns>
	private GameObject RemoveEncryptLock( Tile t )
	{
		//lock is being replaced, so doesnt need to be accurate
		t.lockCount = 0;

		// A lock that is already destroyed returns null, so the caller keeps the original gem.
		EncryptGemDisplayController encryptGem = t.GetComponent<EncryptGemDisplayController>();
		if( encryptGem && encryptGem.destroyed ) return null;
		
		// The returned empty gem replaces the encrypted tile, and the caller destroys it in place
		// of the original.
		GameObject result = puzzleAssignee.ReplaceWithEmptyGem( t, false );
		if( encryptGem ) encryptGem.StartExplodeAnimation();
		
		return result;
	}
	#endregion
	#region overrides
	/// NOTE:
	/// Since this will be triggered upon usage of skill,
	/// this will always add iconm for each turns that it is active in player tray icons.
	/// Therefore, it can be overriden.
	public override void AddIconOnTray(string iconName = "")
	{
		// Override this.
	}
	#endregion

	#region abstractions
	/// <summary>
	/// Names for the subgroup Others codes that Init handles.
	/// </summary>
	public enum PowerGems {
		Blaster = 44,
		Line = 45,
		Hyper = 46,
		BlasterLine = 47,
		BlasterHyper = 48,
		LineHyper = 49,
		RandomPower = 50,
		Normal = 99
	}
	#endregion
}
