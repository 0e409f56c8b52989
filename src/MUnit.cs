/*
 * Holds one unit's master record from the "unit_stats" table. FromDict fills the short-named
 * public fields from a key-value record, and ToDict writes them back under the same keys, so a
 * record survives a round trip. The read-only properties expose those fields under longer names.
 * UnitElement turns the raw ue number into an enum that picks the frame textures, unit colour and
 * text colour. Skill ids become MUnitMasterSkill objects through GameLoader.Instance's
 * MetaDataManager, so those getters need the meta data loaded first. Thumbnails, circle icons and
 * prefabs come from the UnitAssetService registered with Service.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EvbeDor;

//-----------------------------------------------------------------------
//		List of units to be used in in-game
//-----------------------------------------------------------------------
public class MUnit : MBaseObject
{
    /// <summary>
    /// Element codes as stored in the ue field. The numbers are the stored values, so they are not
    /// in sequence and changing one would misread existing records. eNoElement (-1) is also what
    /// UnitElement returns for any ue that matches none of them.
    /// </summary>
    public enum enumUnitElement
    {
        eRED = 5,
        eGREEN = 3,
        eBLUE = 6,
        ePURPLE = 7,
        eYELLOW = 8,
        eNoElement = -1,
    }

    // user defined data.
    [SerializeField]
    public string an;   // archetype naming
    [SerializeField]
    public string _nm;  // unit name
    [SerializeField]
    public uint ne;     // next evolution unit for each unit
    /// <summary>
    /// UnitElement checks this raw value against enumUnitElement before casting, so unknown codes
    /// never reach the texture and colour switches as undeclared enum values.
    /// </summary>
    [SerializeField]
    public int ue;      // element of a unit, see enumUnitElement
    [SerializeField]
    public int ml;      // maximum level available for a unit
    [SerializeField]
    public int em;      // exp modification between units mainly to adjust for consumable exp value of a unit
    [SerializeField]
    public int ug;      // unit growth formula
    [SerializeField]
    public int rt;      // rarity of a unit
    [SerializeField]
    public int mr;      // max rarity of a unit
    [SerializeField]
    public int evm;     // evolution materials
    [SerializeField]
    public int net;     // number of evolution times
    [SerializeField]
    public int c;       // cost of selling a unit
    [SerializeField]
    public int ss;      // start speed
    [SerializeField]
    public int at;      // attack type
    /// <summary>
    /// GetAttackFrameRates parses this string, so every ';'-separated piece must be an integer.
    /// </summary>
    [SerializeField]
    public string afr;  // animation frames of action points for one attack animation separated by ; for multiple hits
    [SerializeField]
    public int na;      // number of attacks
    /// <summary>
    /// The min and max pairs (hm/hmx, am/amx, dm/dmx, rm/rmx) give each stat at level 1 and at max
    /// level ml, and the string after each pair names its growth type. Nothing in this class
    /// computes a stat between the two ends.
    /// </summary>
    [SerializeField]
    public int hm;      // min HP with a level 1 unit
    [SerializeField]
    public int hmx;     // max HP with a max level unit
    [SerializeField]
    public string hg;   // HP growth type
    [SerializeField]
    public int am;      // min attack with a level 1 unit
    [SerializeField]
    public int amx;     // max attack with a max level unit
    [SerializeField]
    public string ag;   // attack growth type
    [SerializeField]
    public int dm;      // min defence with a level 1 unit
    [SerializeField]
    public int dmx;     // max defence with a max level unit
    [SerializeField]
    public string dg;   // defence growth type
    [SerializeField]
    public int rm;      // min recover with a level 1 unit
    [SerializeField]
    public int rmx;     // max recover with a max level unit
    [SerializeField]
    public string rg;   // recover growth type
    [SerializeField]
    public int mps;     // max allowed number of passive skill
    /// <summary>
    /// A passive, leader or active skill id of 0 or below means an empty slot; the matching getter
    /// returns null without a lookup.
    /// </summary>
    [SerializeField]
    public int pas1;    // passive skill 1
    [SerializeField]
    public int pas2;    // passive skill 2
    [SerializeField]
    public int pas3;    // passive skill 3
    [SerializeField]
    public int pas4;    // passive skill 4
    [SerializeField]
    public int ls;      // leader skill
    [SerializeField]
    public int ac;      // active skill
    [SerializeField]
    public int smc;     // skill mana cost in battle
    [SerializeField]
    public string sd;   // skill description
    [SerializeField]
    public int sc;      // skill cool time
    [SerializeField]
    public int us;      // unit size
    [SerializeField]
    public int ut;      // unit type

    //---------------------------------------------------------
    // function FromDict
    //---------------------------------------------------------
    public override void FromDict(DictionaryExtended info)
    {
        // Base fields are read first, then each field under its own short key, which must match
        // the key ToDict writes for the round trip to hold.
        base.FromDict(info);
        an = info.Get<string>("an");
        _nm = info.Get<string>("_nm");
        // ne is read as object and passed to Convert.ToUInt32, so any numeric type the record
        // holds converts. A null value gives 0, and a negative or too large number throws
        // OverflowException.
        ne = Convert.ToUInt32(info.Get<object>("ne"));
        ue = info.Get<int>("ue");
        ml = info.Get<int>("ml");
        em = info.Get<int>("em");
        ug = info.Get<int>("ug");
        rt = info.Get<int>("rt");
        mr = info.Get<int>("mr");
        evm = info.Get<int>("evm");
        net = info.Get<int>("net");
        c = info.Get<int>("c");
        ss = info.Get<int>("ss");
        at = info.Get<int>("at");
        afr = info.Get<string>("afr");
        na = info.Get<int>("na");
        hm = info.Get<int>("hm");
        hmx = info.Get<int>("hmx");
        hg = info.Get<string>("hg");
        am = info.Get<int>("am");
        amx = info.Get<int>("amx");
        ag = info.Get<string>("ag");
        dm = info.Get<int>("dm");
        dmx = info.Get<int>("dmx");
        dg = info.Get<string>("dg");
        rm = info.Get<int>("rm");
        rmx = info.Get<int>("rmx");
        rg = info.Get<string>("rg");
        mps = info.Get<int>("mps");
        pas1 = info.Get<int>("pas1");
        pas2 = info.Get<int>("pas2");
        pas3 = info.Get<int>("pas3");
        pas4 = info.Get<int>("pas4");
        ls = info.Get<int>("ls");
        ac = info.Get<int>("ac");
        smc = info.Get<int>("smc");
        sd = info.Get<string>("sd");
        sc = info.Get<int>("sc");
        us = info.Get<int>("us");
        ut = info.Get<int>("ut");
    }

    //---------------------------------------------------------
    // function ToDict
    //---------------------------------------------------------
    public override Dictionary<string, object> ToDict()
    {
        // Starts from the base dictionary and adds every field under the key FromDict reads. Add
        // throws ArgumentException if the base already holds one of these keys, so key names must
        // stay distinct from MBaseObject's.
        Dictionary<string, object> result = base.ToDict();
        result.Add("an", this.an);
        result.Add("_nm", this._nm);
        // ne goes in as uint, which FromDict's Convert.ToUInt32 reads back unchanged.
        result.Add("ne", this.ne);
        result.Add("ue", this.ue);
        result.Add("ml", this.ml);
        result.Add("em", this.em);
        result.Add("ug", this.ug);
        result.Add("rt", this.rt);
        result.Add("mr", this.mr);
        result.Add("evm", this.evm);
        result.Add("net", this.net);
        result.Add("c", this.c);
        result.Add("ss", this.ss);
        result.Add("at", this.at);
        result.Add("afr", this.afr);
        result.Add("na", this.na);
        result.Add("hm", this.hm);
        result.Add("hmx", this.hmx);
        result.Add("hg", this.hg);
        result.Add("am", this.am);
        result.Add("amx", this.amx);
        result.Add("ag", this.ag);
        result.Add("dm", this.dm);
        result.Add("dmx", this.dmx);
        result.Add("dg", this.dg);
        result.Add("rm", this.rm);
        result.Add("rmx", this.rmx);
        result.Add("rg", this.rg);
        result.Add("mps", this.mps);
        result.Add("pas1", this.pas1);
        result.Add("pas2", this.pas2);
        result.Add("pas3", this.pas3);
        result.Add("pas4", this.pas4);
        result.Add("ls", this.ls);
        result.Add("ac", this.ac);
        result.Add("smc", this.smc);
        result.Add("sd", this.sd);
        result.Add("sc", this.sc);
        result.Add("us", this.us);
        result.Add("ut", this.ut);
        return result;
    }

    //---------------------------------------------------------
    public string ArchtypeNaming
    {
        get
        {
            return an;
        }
    }

    //---------------------------------------------------------
    public string UnitName
    {
        get
        {
            return _nm;
        }
    }

    //---------------------------------------------------------
    public uint NextEvolve
    {
        get
        {
            return ne;
        }
    }

    //---------------------------------------------------------
    public enumUnitElement UnitElement
    {
        get
        {
            // Enum.IsDefined checks the raw int against the declared values. For example, ue 6
            // gives eBLUE, ue 4 logs a warning and gives eNoElement, and ue -1 gives eNoElement
            // without a warning.
            if (Enum.IsDefined(typeof(enumUnitElement), ue))
            {
                return (enumUnitElement)ue;
            }
            else
            {
                D.Warn("Element Does Not Exist");
                return enumUnitElement.eNoElement;
            }
        }
    }

    //---------------------------------------------------------
    public int MaxLevel
    {
        get
        {
            return ml;
        }
    }

    //---------------------------------------------------------
    public int ExpMod
    {
        get
        {
            return em;
        }
    }

    //---------------------------------------------------------
    public int UnitGrowth
    {
        get
        {
            return ug;
        }
    }

    //---------------------------------------------------------
    public int RarityTier
    {
        get
        {
            return rt;
        }
    }

    //---------------------------------------------------------
    public int MaxRarityTier
    {
        get
        {
            return mr;
        }
    }

    //---------------------------------------------------------
    public int EvolveMaterials
    {
        get
        {
            return evm;
        }
    }

    //---------------------------------------------------------
    public int NumberOfEvolveTimes
    {
        get
        {
            return net;
        }
    }

    //---------------------------------------------------------
    public int Cost
    {
        get
        {
            return c;
        }
    }

    //---------------------------------------------------------
    public int StartSpeed
    {
        get
        {
            return ss;
        }
    }

    //---------------------------------------------------------
    public int AttackType
    {
        get
        {
            return at;
        }
    }

    //---------------------------------------------------------
    public string AttackFrameRate
    {
        get
        {
            return afr;
        }
    }

    //---------------------------------------------------------
    public int NumberOfAttack
    {
        get
        {
            return na;
        }
    }

    //---------------------------------------------------------
    public int MinHP
    {
        get
        {
            return hm;
        }
    }

    //---------------------------------------------------------
    public int MaxHP
    {
        get
        {
            return hmx;
        }
    }

    //---------------------------------------------------------
    public string GainHP
    {
        get
        {
            return hg;
        }
    }

    //---------------------------------------------------------
    public int MinAttack
    {
        get
        {
            return am;
        }
    }

    //---------------------------------------------------------
    public int MaxAttack
    {
        get
        {
            return amx;
        }
    }

    //---------------------------------------------------------
    public string GainAttack
    {
        get
        {
            return ag;
        }
    }

    //---------------------------------------------------------
    public int MinDefence
    {
        get
        {
            return dm;
        }
    }

    //---------------------------------------------------------
    public int MaxDefence
    {
        get
        {
            return dmx;
        }
    }

    //---------------------------------------------------------
    public string GainDefence
    {
        get
        {
            return dg;
        }
    }

    //---------------------------------------------------------
    public int MinRecovery
    {
        get
        {
            return rm;
        }
    }

    //---------------------------------------------------------
    public int MaxRecovery
    {
        get
        {
            return rmx;
        }
    }

    //---------------------------------------------------------
    public string GainRecovery
    {
        get
        {
            return rg;
        }
    }

    //---------------------------------------------------------
    public int MaxPassiveSkillsIdx
    {
        get
        {
            return mps;
        }
    }

    //---------------------------------------------------------
    public int Passive1
    {
        get
        {
            return pas1;
        }
    }

    //---------------------------------------------------------
    public int Passive2
    {
        get
        {
            return pas2;
        }
    }

    //---------------------------------------------------------
    public int Passive3
    {
        get
        {
            return pas3;
        }
    }

    //---------------------------------------------------------
    public int Passive4
    {
        get
        {
            return pas4;
        }
    }

    //---------------------------------------------------------
    public int Leadership
    {
        get
        {
            return ls;
        }
    }

    //---------------------------------------------------------
    public int Active
    {
        get
        {
            return ac;
        }
    }

    //---------------------------------------------------------
    public int SkillManaCost
    {
        get
        {
            return smc;
        }
    }

    //---------------------------------------------------------
    public string SkillDescription
    {
        get
        {
            return sd;
        }
    }

    //---------------------------------------------------------
    public int SkillCooldown
    {
        get
        {
            return sc;
        }
    }

    //---------------------------------------------------------
    public int UnitSize
    {
        get
        {
            return us;
        }
    }

    //---------------------------------------------------------
    private Color F_RED
    {
        // Element colours used by GetUnitColor and, for purple, by GetTextColor. Each get builds a
        // new Color from RGB values in 0..1, with alpha 1.
        get
        {
            return new Color(0.88235f, 0f, 0f);
        }
    }

    //---------------------------------------------------------
    private Color F_PURPLE
    {
        get
        {
            return new Color(0.5098f, 0f, 1f);
        }
    }

    //---------------------------------------------------------
    private Color F_YELLOW
    {
        get
        {
            return new Color(1f, 0.8235f, 0f);
        }
    }

    //---------------------------------------------------------
    private Color F_BLUE
    {
        get
        {
            return new Color(0f, 0.1765f, 0.902f);
        }
    }

    //---------------------------------------------------------
    private Color F_GREEN
    {
        get
        {
            return new Color(0.098039f, 0.784313f, 0.588235f);
        }
    }

    //---------------------------------------------------------
    private Color F_GRAY
    {
        // Fallback colour for eNoElement and for any element without its own case.
        get
        {
            return new Color(0.5f, 0.5f, 0.5f);
        }
    }

    //------------------------------------------
    // function get leader skill
    //------------------------------------------
    public MUnitMasterSkill GetLeaderSkill()
    {
        // Only ids above 0 are looked up, so 0 or a negative id returns null without touching the
        // meta manager. The result is cast directly, so an entry of another type throws
        // InvalidCastException.
        if (Leadership > 0)
        {
            // The manager is fetched on every call, so the result reflects whatever table is
            // loaded at that moment.
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            // The table name matches MUnitMasterSkill.getTableName, so the id must be a row of
            // that table.
            return (MUnitMasterSkill)mngr.GetMetaObject(Leadership, "unit_master_skills");
        }
        return null;
    }

    //---------------------------------------------------------
    // function get active skill
    //---------------------------------------------------------
    public MUnitMasterSkill GetActiveSkill()
    {
        // Same lookup as GetLeaderSkill, for the active skill id held in ac.
        if (Active > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MUnitMasterSkill)mngr.GetMetaObject(Active, "unit_master_skills");
        }
        return null;
    }

    //---------------------------------------------------------
    // function get passive skill 1
    //---------------------------------------------------------
    public MUnitMasterSkill GetPassiveSkill1()
    {
        // Same pattern for passive slot 1; the four passive getters differ only in the field they
        // read.
        if (pas1 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MUnitMasterSkill)mngr.GetMetaObject(pas1, "unit_master_skills");
        }
        return null;
    }

    //---------------------------------------------------------
    // function get passive skill 2
    //---------------------------------------------------------
    public MUnitMasterSkill GetPassiveSkill2()
    {
        if (pas2 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MUnitMasterSkill)mngr.GetMetaObject(pas2, "unit_master_skills");
        }
        return null;
    }

    //---------------------------------------------------------
    // function get passive skill 3
    //---------------------------------------------------------
    public MUnitMasterSkill GetPassiveSkill3()
    {
        if (pas3 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MUnitMasterSkill)mngr.GetMetaObject(pas3, "unit_master_skills");
        }
        return null;
    }

    //---------------------------------------------------------
    // function get passive skill 4
    //---------------------------------------------------------
    public MUnitMasterSkill GetPassiveSkill4()
    {
        if (pas4 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MUnitMasterSkill)mngr.GetMetaObject(pas4, "unit_master_skills");
        }
        return null;
    }

    //-----------------------------------
    // functin GetAttackFrameRates
    //-----------------------------------
    public List<int> GetAttackFrameRates()
    {
        // Splits afr on ';' and converts each piece in order, one entry per hit: "12;20;31" gives
        // [12, 20, 31]. afr must not be null. Convert.ToInt32 throws FormatException on an empty
        // or non-numeric piece, such as the empty one a trailing ';' leaves.
        string[] fr_seperated = afr.Split(';');
        // Capacity is preset to the piece count, since every piece becomes exactly one entry.
        List<int> frameList = new List<int>(fr_seperated.Length);
        foreach (string fr in fr_seperated)
        {
            int frame_value = Convert.ToInt32(fr);
            frameList.Add(frame_value);
        }
        return (frameList);
    }

    //-----------------------------------
    // functin GetIconThumbnailTexture
    //-----------------------------------
    public Texture GetIconThumbnailTexture()
    {
        // Asks the UnitAssetService for this unit's THUMB asset, keyed by ID narrowed to int. The
        // as cast gives null when nothing comes back or the asset is not a Texture.
        var assetService = Service.Get<UnitAssetService>();

        return assetService.getAsset(ID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB) as Texture;
    }

    //-----------------------------------
    // functin GetBigFrameTexture
    //-----------------------------------
    public Texture GetBigFrameTexture()
    {
        Texture tex = null;
        // Blue is the fallback: eBLUE, eNoElement and any value reaching default all load the blue
        // big frame. Resources.Load returns null when no texture exists at the path, and that null
        // is passed on.
        switch (this.UnitElement)
        {
            // default is stacked with eBLUE, so every path through the switch assigns a texture
            // path.
            default:
            case enumUnitElement.eBLUE:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_blue") as Texture;
                break;
            case enumUnitElement.eGREEN:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_green") as Texture;
                break;
            case enumUnitElement.ePURPLE:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_purple") as Texture;
                break;
            case enumUnitElement.eRED:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_red") as Texture;
                break;
            case enumUnitElement.eYELLOW:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_yellow") as Texture;
                break;
            case enumUnitElement.eNoElement:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_blue") as Texture;
                break;
        }
        return tex;
    }

    //-----------------------------------
    // functin GetSmallFrameTexture
    //-----------------------------------
    public Texture GetSmallFrameTexture()
    {
        Texture tex = null;
        // Same mapping as GetBigFrameTexture, with blue as the fallback, but for the small
        // avatar_frame textures.
        switch (this.UnitElement)
        {
            default:
            case enumUnitElement.eBLUE:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue") as Texture;
                break;
            case enumUnitElement.eGREEN:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_green") as Texture;
                break;
            case enumUnitElement.ePURPLE:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_purple") as Texture;
                break;
            case enumUnitElement.eRED:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_red") as Texture;
                break;
            case enumUnitElement.eYELLOW:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_yellow") as Texture;
                break;
            case enumUnitElement.eNoElement:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue") as Texture;
                break;
        }
        return tex;
    }

    //-----------------------------------
    // functin GetUnitColor
    //-----------------------------------
    public Color GetUnitColor()
    {
        // Starts at gray and only replaces it for the five real elements, so eNoElement and any
        // undeclared value stay gray.
        Color col = F_GRAY;
        switch (this.UnitElement)
        {
            case enumUnitElement.eBLUE:
                col = F_BLUE;
                break;
            case enumUnitElement.eGREEN:
                col = F_GREEN;
                break;
            case enumUnitElement.ePURPLE:
                col = F_PURPLE;
                break;
            case enumUnitElement.eRED:
                col = F_RED;
                break;
            case enumUnitElement.eYELLOW:
                col = F_YELLOW;
                break;
        }
        return col;
    }
    //-----------------------------------
    // functin GetTextColor
    //-----------------------------------
    public Color GetTextColor()
    {
        // Uses Unity's built-in cyan, green, red and yellow for text. Purple has no built-in, so
        // it reuses F_PURPLE. eNoElement stays gray.
        Color col = F_GRAY;
        switch (this.UnitElement)
        {
            case enumUnitElement.eBLUE:
                col = Color.cyan;
                break;
            case enumUnitElement.eGREEN:
                col = Color.green;
                break;
            case enumUnitElement.ePURPLE:
                col = F_PURPLE;
                break;
            case enumUnitElement.eRED:
                col = Color.red;
                break;
            case enumUnitElement.eYELLOW:
                col = Color.yellow;
                break;
        }
        return col;
    }
    //-----------------------------------
    // functin GetFullTexture
    //-----------------------------------
    public Texture GetFullTexture()
    {
        // Loads from Resources by the id padded to four digits. For example, an _id of 42 loads
        // Textures/UnitFull/0042, while ids of five or more digits keep all their digits.
        Texture texture = Resources.Load<Texture>("Textures/UnitFull/" + _id.ToString("D4"));
        return texture;
    }

    //-----------------------------------
    // functin GetFullUnitPrefab
    //-----------------------------------
    public GameObject GetFullUnitPrefab()
    {
        var assetService = Service.Get<UnitAssetService>();

        // Same asset service lookup as GetIconThumbnailTexture with the PREFAB type. The as cast
        // gives null unless the asset is a GameObject.
        GameObject prefab = assetService.getAsset(ID, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB) as GameObject;
        return prefab;
    }

    //-----------------------------------
    // functin GetCircleThumbnail
    //-----------------------------------
    public Texture GetCircleThumbnail()
    {
        var assetService = Service.Get<UnitAssetService>();

        // The CIRCLE asset of the same unit; null if it is missing or not a Texture.
        return assetService.getAsset(ID, UnitBundleLoader.UNIT_ASSET_TYPE.CIRCLE) as Texture;
    }

    //Override
    public override string getTableName() { return "unit_stats"; }

    //-------------------------------------------------------------
    public override Dictionary<string, Dictionary<string, int>> GetResourceListAndVersions()
    {
        // Builds a map from asset key to a single {asset name: version} pair. A key whose asset
        // name, looked up with "k", is null or empty is left out entirely, so the result can be
        // empty.
        Dictionary<string, Dictionary<string, int>> retVal = new Dictionary<string, Dictionary<string, int>>();

        // Only the key "u" is listed. Each key in this array gets its own entry in the result.
        string[] keys = { "u" };
        for (int i = 0; i < keys.Length; ++i)
        {
            string assetName = GetAssetNameForKey(keys[i], "k");

            Dictionary<string, int> assetVersions = new Dictionary<string, int>();
            if (!string.IsNullOrEmpty(assetName))
            {
                // The version read is the one stored for the current device type key.
                int version = GetAssetVersionForKey(keys[i], EvbeDorUtilities.GetDeviceTypeKey());
                assetVersions.Add(assetName, version);

                retVal.Add(keys[i], assetVersions);
            }
        }
        return retVal;
    }
}
