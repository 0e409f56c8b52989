/*
 * Shows a small panel with a unit's name, attribute colour, attack and skill charge while the
 * player keeps holding on that unit. ShowMe must be called every frame during the hold: it builds
 * up hold time and resets the release timer. Update counts time since the last ShowMe and hides
 * the panel once delayTimeToHide passes. HideMe deactivates the object, so Update only runs while
 * the panel is visible.
 */
using UnityEngine;

public class UnitQuickView : MonoBehaviour
{
    static private UnitQuickView _instance;
    /// <summary>
    /// Lazily finds the scene instance on first use. Awake also assigns it, so it is set even
    /// before any lookup.
    /// </summary>
    static public UnitQuickView Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(UnitQuickView)) as UnitQuickView;
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    public UILabel unitName = null;
    public UISprite unitIconAttribute = null;
    public UILabel unitAttack = null;
    public UILabel skillName = null;
    public UILabel skillCD = null;

    public float holdTimeToShow = 1.0f;
    public float delayTimeToHide = 0.5f;

    public float currentHoldTime = 0.0f;
    public float currentReleaseTime = 0.0f;

    private PlayerCard currentTarget;
    private PlayerCard displayedTarget;
    private SkillBase displayedTargetSkill;
    private int displayedTargetCurrentEnergy;
    private bool isVisible = false;

    /// <summary>
    /// The first call for a new target adds no time, and hold time is only reset while the panel is
    /// hidden. So while visible, switching units updates the details on the next call. At 60 frames
    /// per second, about 61 calls on the same unit pass holdTimeToShow of 1.0 second.
    /// </summary>
    public void ShowMe(PlayerCard target)
    {
        if (currentTarget != target)
        {
            currentTarget = target;

            if (!isVisible)
            {
                currentHoldTime = 0.0f;
            }
        }
        else
        {
            currentHoldTime += Time.deltaTime;

            if (currentHoldTime > holdTimeToShow)
            {
                UpdateDetails();

                isVisible = true;
                gameObject.SetActive(true);
            }
        }

        currentReleaseTime = 0;
    }

    /// <summary>
    /// Skips the rebuild when the same unit is shown and its skill energy has not changed since the
    /// last display.
    /// </summary>
    void UpdateDetails()
    {
        if (displayedTarget == currentTarget 
            && displayedTargetSkill != null 
            && displayedTargetSkill.currentEnergy == displayedTargetCurrentEnergy)
        {
            return;
        }

        displayedTarget = currentTarget;

        // Indexed by the card's _type, so only values 0 to 4 have a sprite.
        string[] countsColorStrLUT = { "counter_container_RED", 
                                       "counter_container_BLUE", 
                                       "counter_container_GREEN", 
                                       "counter_container_YELLOW",
                                       "counter_container_PURPLE" };

        if (currentTarget == null || currentTarget.unit == null) return;
        var unit = currentTarget.unit.getMetaUnit();

        unitName.SetLocalizedText( unit.UnitName );
        unitIconAttribute.spriteName = countsColorStrLUT[ (int)currentTarget._type ];
        unitAttack.SetLocalizedText( currentTarget.GetActualAP().ToString() );
        MUnitMasterSkill skill = unit.GetActiveSkill();
        if (skill != null)
        {
            skillName.SetLocalizedText( skill.SkillName );

            SkillBase theSkill = currentTarget.GetComponent<SkillBase>();

            displayedTargetCurrentEnergy = theSkill.currentEnergy;
            // The shown charge is capped at the full amount. With 7 energy and a cost of 5, the
            // label reads "5/5".
            if (displayedTargetCurrentEnergy > theSkill.energyToCharge)
            {
                displayedTargetCurrentEnergy = theSkill.energyToCharge;
            }

            skillCD.SetLocalizedText( displayedTargetCurrentEnergy.ToString() + "/" + theSkill.energyToCharge.ToString() );

            displayedTargetSkill = theSkill;
        }
        else
        {
            skillName.text = string.Empty;
            skillCD.text = string.Empty;
        }
    }

    void HideMe()
    {
        isVisible = false;
        gameObject.SetActive(false);

        // Clearing the target makes the next ShowMe treat any unit as new, so the hold timer
        // starts over.
        currentTarget = null;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        currentReleaseTime += Time.deltaTime;
        if (currentReleaseTime > delayTimeToHide)
        {
            HideMe();
        }
    }

    void Awake()
    {
        Instance = this;
        // The panel starts hidden and inactive until a hold lasts long enough.
        HideMe();
    }
}
