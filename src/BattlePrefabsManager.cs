/*
 * Holds the battle's particle, damage-label, popup and enemy effect prefabs, all assigned in the
 * inspector, behind a scene singleton so other battle code can read them without a direct
 * reference.
 */
using UnityEngine;
using EvbeDor;

public class BattlePrefabsManager : MonoBehaviour 
{

    // Singleton
    static BattlePrefabsManager _instance = null;
    /// <summary>
    /// Searches the scene with FindObjectOfType only while the cached reference is null, so later
    /// calls reuse the cache; it returns null when no such object exists.
    /// </summary>
    public static BattlePrefabsManager Instance 
    {
        get{
            if(_instance == null)
            {
                _instance = FindObjectOfType(typeof (BattlePrefabsManager)) as BattlePrefabsManager;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Every array marked this way is indexed by elemental type, so its length and order must
    /// follow that type's values.
    /// </summary>
    public GameObject[] _particleProjectiles;           // number of elemental type
    public GameObject[] _particleExplosions;            // number of elemental type
    public GameObject[] _particleHeadButt;              // number of elemental type
    public GameObject[] _particleLaser;                 // number of elemental type
    public GameObject[] _particleMatchEffect;           // number of elemental type
    public GameObject[] _particleFlyTrail;              // number of elemental type
    public GameObject[] _particleAOEAttack;             // number of elemental type
    public GameObject[] _particleGemInEffect;             // number of elemental type
    public GameObject[] _particleGemOutEffect;             // number of elemental type
    public GameObject[] _particlePlayerGenericSkill;    // number of elemental type

    public GameObject _bombParticleEffect;
    public GameObject _particleHealBar;
    public GameObject _damageLabelPrefab;               // num damage label
    public GameObject _damageLabelPrefabForPlayer;      // num damage label
    public GameObject _skillConfirmPopup;
    public GameObject _heroSkillConfirmPopup;
    public GameObject enemyEntryEffect;
    public GameObject doubleHyperTrail = null;

    public GameObject[] dropEnemy;                      // number of elemental type
    public GameObject[] explodeEnemy;                   // number of elemental type

    /// <summary>
    /// Returns the array itself rather than a copy, so callers can replace its elements.
    /// </summary>
    public GameObject[] ParticleLasers
    {
        get{
            return _particleLaser;
        }
    }

    private void Start()
    {
    }
}
