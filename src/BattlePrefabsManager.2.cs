/*
 * Holds prefab references for battle particles, popups and damage labels, assigned in the Unity
 * inspector, and gives other code a single scene-wide access point through a lazily found
 * Instance.
 */
using UnityEngine;

public class BattlePrefabsManager : MonoBehaviour {
	public GameObject[] _particleProjectiles;
	public GameObject[] _particleExplosions;
	public GameObject[] _particleHeadButt;
	public GameObject[] _particleLaser;
	public GameObject[] _particleMatchEffect;
    public GameObject[] _particleFlyTrail;
	public GameObject[] _particleAOEAttack;
    public GameObject[] _particleGemInEffect;
    public GameObject[] _particleGemOutEffect;
    public GameObject[] _particlePlayerGenericSkill;
	public GameObject _bombParticleEffect;

	public GameObject _particleHealBar;

    public GameObject _damageLabelPrefab;
    public GameObject _damageLabelPrefabForPlayer;

    public GameObject _skillConfirmPopup;
    public GameObject _heroSkillConfirmPopup;
    public GameObject enemyEntryEffect;
	public GameObject doubleHyperTrail;
	
	public GameObject[] dropEnemy;
	public GameObject[] explodeEnemy;
	
	private static BattlePrefabsManager _instance = null;
	public static BattlePrefabsManager Instance
	{
		get
		{
			if (_instance == null) 
			{
				// The scene is searched only while the cache is null, so a missing manager makes
				// Instance return null and repeats the search on each access.
				_instance = FindObjectOfType (typeof(BattlePrefabsManager)) as BattlePrefabsManager;
			}
			return _instance;
		}
	}

	/// <summary>
	/// Returns the inspector array itself, not a copy, so changes to its elements are shared.
	/// </summary>
	public GameObject[] ParticleLasers
	{
		get
		{
			return _particleLaser;
		}
	}
	
	void Start () 
	{
		
	}
	
}
