using UnityEngine;
using EvbeDor;
using System;
using System.Collections.Generic;

public class MUnit : MBaseObject
{
	/// <summary>
	/// Values are the raw ids stored in the "ue" field, not a 0-based sequence, so casting any
	/// other int gives an undefined member; eNoElement marks an unknown element.
	/// </summary>
	public enum enumUnitElement : int
	{
		eRED =5,
		eGREEN =3,
		eBLUE =6,
		ePURPLE =7,
		eYELLOW=8,
		eNoElement = -1,
	}

	[SerializeField]
	public string an;
	[SerializeField]
	public string _nm;	// unit name
	[SerializeField]	
	public uint ne;	// Next Evolve
	[SerializeField]	
	public int ue ;	// Unit Element
	[SerializeField]
	public int ml ;	// Max Level
	[SerializeField]
	public int em ;	// Exp Mod 
	[SerializeField]
	public int ug;	// Unit Growth
	[SerializeField]
	public int rt;	// Rarity Tier
	[SerializeField]
	public int mr;	// Max Rarity Tier
	[SerializeField]
	public int evm;	// Evolve Materials
	[SerializeField]
	public int net;	// Number of Evolvetimes
	[SerializeField]
	public int c;	// Cost
	[SerializeField]
	public int ss;	// Start Speed
	[SerializeField]
	public int at;	// Attack type
	[SerializeField]
	public string afr;	// attack frame rates divided by ';'
	[SerializeField]
	public int na;	// numer of attacks
	[SerializeField]
	public int hm;	// HP Min
	[SerializeField]
	public int hmx;	// HP Max
	[SerializeField]
	public string hg;	// HP Exp Growth format coefficient minus, a*(x^n) + b
	[SerializeField]
	public int am;	// Attack Min
	[SerializeField]
	public int amx;	// Attack Max
	[SerializeField]
	public string ag;	// Attack Exp Growth format coefficient minus, a*(x^n) + b
	[SerializeField]
	public int dm;	// Deffence Min
	[SerializeField]
	public int dmx;	// Defence max
	[SerializeField]
	public string dg;	// Defence Exp Growth format coefficient minus, a*(x^n) + b
	[SerializeField]
	public int rm;	// Recovery Min
	[SerializeField]
	public int rmx;	// Recovery max
	[SerializeField]
	public string rg;	// Recovery Exp Growth format coefficient minus, a*(x^n) + b
	[SerializeField]
	public int mps;	// Max Passive skills index
	[SerializeField]
	public int pas1;	// Passive Skill 1
	[SerializeField]
	public int pas2;	// Passive Skill 2
	[SerializeField]
	public int pas3;	// Passive Skill 3
	[SerializeField]
	public int pas4;	// Passive Skill 4
	[SerializeField]
	public int ls;	// Leadership
	[SerializeField]
	public int ac;	// Active
	[SerializeField]
	public int sc;	// Skill Cost 
	[SerializeField]
	public int smc;	// Skill Mana Cost
	[SerializeField]
	public string sd;	// Skill description format({sk[1]},{sk[2]},...{sk[n]})
	[SerializeField]
	public int us;	// Unit Size
	[SerializeField]
	public int ut;	// Unit Tag 


	private Color F_RED    { get { return new Color(0.88235f	, 0.0f		, 0.0f		); } }
	private Color F_PURPLE { get { return new Color(0.5098f		, 0.0f		, 1f		); } }
	private Color F_YELLOW { get { return new Color(1.0f		, 0.8235f	, 0.0f		); } }
	private Color F_BLUE   { get { return new Color(0.0f		, 0.1765f	, 0.902f	); } }
	private Color F_GREEN  { get { return new Color(0.098039f	, 0.784313f	, 0.588235f	); } }
	private Color F_GRAY   { get { return new Color(0.5f		, 0.5f		, 0.5f		); } }
	
	public MUnit () {}
	
	/// <summary>
	/// Every key read here must be present in the table row; ToDict writes the same keys back so a
	/// round trip keeps all fields.
	/// </summary>
	public override void FromDict (DictionaryExtended info)
	{
		base.FromDict (info);
		
		this.an				= info.Get<string>("an"		);
		this._nm			= info.Get<string>("_nm"	);
		// "ne" may arrive as any numeric boxed type, so it goes through Convert rather than a
		// typed Get.
		this.ne			    = Convert.ToUInt32(info.Get<object>("ne"));
		this.ue				= info.Get<int>("ue"	);
		this.ml				= info.Get<int>("ml"	);
		this.em				= info.Get<int>("em"	);
		this.ug				= info.Get<int>("ug"	);
		this.rt				= info.Get<int>("rt"	);
		this.mr				= info.Get<int>("mr"	);
		this.evm			= info.Get<int>("evm"	);
		this.net			= info.Get<int>("net"	);
		this.c				= info.Get<int>("c"		);
		this.ss			    = info.Get<int>("ss"	);
		this.at				= info.Get<int>("at"	);
		this.afr			= info.Get<string>("afr"	);
		this.na				= info.Get<int>("na"	);
		this.hm				= info.Get<int>("hm"	);
		this.hmx			= info.Get<int>("hmx"	);
		this.hg				= info.Get<string>("hg"	);
		this.am				= info.Get<int>("am"	);
		this.amx			= info.Get<int>("amx"	);
		this.ag				= info.Get<string>("ag"	);
		this.dm				= info.Get<int>("dm"	);
		this.dmx			= info.Get<int>("dmx"	);
		this.dg				= info.Get<string>("dg"	);
		this.rm				= info.Get<int>("rm"	);
		this.rmx			= info.Get<int>("rmx"	);
		this.rg				= info.Get<string>("rg"	);
		this.mps			= info.Get<int>("mps"	);
		this.pas1			= info.Get<int>("pas1"	);
		this.pas2			= info.Get<int>("pas2"	);
		this.pas3			= info.Get<int>("pas3"	);
		this.pas4			= info.Get<int>("pas4"	);
		this.ls				= info.Get<int>("ls"	);
		this.ac				= info.Get<int>("ac"	);
		this.smc			= info.Get<int>("smc"	);
		this.sd				= info.Get<string>("sd"	);
		this.sc			    = info.Get<int>("sc"	);
		this.us				= info.Get<int>("us"	);
		this.ut				= info.Get<int>("ut"	);
	}
	
	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so none of these keys may also be written by the
	/// base ToDict.
	/// </summary>
	public override Dictionary<string, object> ToDict ()
	{
		var data = base.ToDict ();

		data.Add("an"		,this.an	);
		data.Add("_nm"		,this._nm	);
		data.Add("ne",this.ne);
		data.Add("ue"		,this.ue	);
		data.Add("ml"		,this.ml	);
		data.Add("em"		,this.em	);
		data.Add("ug"		,this.ug	);
		data.Add("rt"		,this.rt	);
		data.Add("mr"		,this.mr	);
		data.Add("evm"		,this.evm	);
		data.Add("net"		,this.net	);
		data.Add("c"		,this.c		);
		data.Add("ss"		,this.ss	);
		data.Add("at"		,this.at	);
		data.Add("afr"		,this.afr	);
		data.Add("na"		,this.na	);
		data.Add("hm"		,this.hm	);
		data.Add("hmx"		,this.hmx	);
		data.Add("hg"		,this.hg	);
		data.Add("am"		,this.am	);
		data.Add("amx"		,this.amx	);
		data.Add("ag"		,this.ag	);
		data.Add("dm"		,this.dm	);
		data.Add("dmx"		,this.dmx	);
		data.Add("dg"		,this.dg	);
		data.Add("rm"		,this.rm	);
		data.Add("rmx"		,this.rmx	);
		data.Add("rg"		,this.rg	);
		data.Add("mps"		,this.mps	);
		data.Add("pas1"		,this.pas1	);
		data.Add("pas2"		,this.pas2	);
		data.Add("pas3"		,this.pas3	);
		data.Add("pas4"		,this.pas4	);
		data.Add("ls"		,this.ls	);
		data.Add("ac"		,this.ac	);
		data.Add("smc"		,this.smc	);
		data.Add("sd"		,this.sd	);
		data.Add("sc"		,this.sc	);	
		data.Add("us"		,this.us	);
		data.Add("ut"		,this.ut	);

		return data;
	}
	
	public string ArchtypeNaming 
	{
		get{
			return an;
		}
	}
	
	public string UnitName 
	{
		get{
			return _nm;	
		}
	}
	public uint NextEvolve 
	{
		get{
			return ne;
		}
	}

	/// <summary>
	/// Any ue not declared in the enum is logged and mapped to eNoElement, so callers never get an
	/// undefined enum value.
	/// </summary>
	public enumUnitElement UnitElement 
	{
		get{
			if(Enum.IsDefined(typeof(enumUnitElement), ue)){
				return (enumUnitElement)ue;
			}
			else{
		    	D.Warn("Element Does Not Exist");
				return enumUnitElement.eNoElement;
			}
		}
	}
	
	public int MaxLevel 
	{
		get{
			return ml;
		}
	}
	
	public int ExpMod 
	{
		get{
			return em;
		}
	}
	
	public int UnitGrowth 
	{
		get{
			return ug;
		}
	}
	
	public int RarityTier 
	{
		get{
			return rt;
		}
	}
	public int MaxRarityTier 
	{
		get{
			return mr;
		}
	}
	
	public int EvolveMaterials 
	{
		get{
			return evm;
		}
	}
	
	public int NumberOfEvolveTimes 
	{
		get{
			return net;
		}
	}
	
	public int Cost 
	{
		get{
			return c;
		}
	}
	
	public int StartSpeed 
	{
		get{
			return ss;
		}
	}
	
	public int AttackType 
	{
		get{
			return at;
		}
	}
	
	public string AttackFrameRate 
	{
		get{
			return afr;
		}
	}
	
	public int NumberOfAttack 
	{
		get{
			return na;
		}
	}
	
	public int MinHP 
	{
		get{
			return hm;
		}
	}
	
	public int MaxHP 
	{
		get{
			return hmx;
		}
	}
	public string GainHP 
	{
		get{
			return hg;
		}
	}
	public int MinAttack 
	{
		get{
			return am;
		}
	}
	
	public int MaxAttack 
	{
		get{
			return amx;
		}
	}
	
	public string GainAttack 
	{
		get{
			return ag;
		}
	}
	
	public int MinDefence 
	{
		get{
			return dm;
		}
	}
	
	public int MaxDefence 
	{
		get{
			return dmx;
		}
	}
	
	public string GainDefence 
	{
		get{
			return dg;
		}
	}
	public int MinRecovery 
	{
		get{
			return rm;
		}
	}
	
	
	public int MaxRecovery 
	{
		get{
			return rmx;
		}
	}
	
	public string GainRecovery 
	{
		get{
			return rg;
		}
	}
	
	public int MaxPassiveSkillsIdx 
	{
		get{
			return mps;
		}
	}
	public int Passive1 
	{
		get{
			return pas1;
		}
	}
	
	public int Passive2 
	{
		get{
			return pas2;
		}
	}
	
	public int Passive3 
	{
		get{
			return pas3;
		}
	}
	
	public int Passive4 
	{
		get{
			return pas4;
		}
	}
	
	public int Leadership 
	{
		get{
			return ls;
		}
	}
	
	public int Active 
	{
		get{
			return ac;
		}
	}
	
	public int SkillManaCost 
	{
		get{
			return smc;
		}
	}
	
	public string SkillDescription 
	{
		get{
			return sd;
		}
	}
	
	/// <summary>
	/// Reads "sc"; the field comment calls it Skill Cost while this property calls it a cooldown.
	/// </summary>
	public int SkillCooldown 
	{
		get{
			return sc;
		}
	}
	
	public int UnitSize 
	{
		get{
			return us;
		}
	}

	// returns null if there is no master skill in that slot id
	public MUnitMasterSkill GetLeaderSkill()
	{
		if(Leadership > 0)
		{
			MetaManager unitMasterSkillMetaManager = GameLoader.Instance.MetaDataManager;
			MBaseObject unitMasterSkillMeta = unitMasterSkillMetaManager.GetMetaObject(Leadership, "unit_master_skills");
			// A direct cast, so a row in that table that is not an MUnitMasterSkill throws
			// InvalidCastException rather than returning null.
			MUnitMasterSkill unitMasterSkillInfo = (MUnitMasterSkill)unitMasterSkillMeta;
			return unitMasterSkillInfo;
		}
		else
		{
			return null;
		}
	}
	// returns null if there is no master skill in that slot id
	public MUnitMasterSkill GetActiveSkill()
	{
		if(Active > 0)
		{
			MetaManager unitMasterSkillMetaManager = GameLoader.Instance.MetaDataManager;
			MBaseObject unitMasterSkillMeta = unitMasterSkillMetaManager.GetMetaObject(Active, "unit_master_skills");
			MUnitMasterSkill unitMasterSkillInfo = (MUnitMasterSkill)unitMasterSkillMeta;
			return unitMasterSkillInfo;
		}
		else
		{
			return null;
		}
	}
	
	// returns null if there is no master skill in that slot id
	public MUnitMasterSkill GetPassiveSkill1()
	{
		if(pas1 > 0)
		{
			MetaManager unitMasterSkillMetaManager = GameLoader.Instance.MetaDataManager;
			MBaseObject unitMasterSkillMeta = unitMasterSkillMetaManager.GetMetaObject(pas1, "unit_master_skills");
			MUnitMasterSkill unitMasterSkillInfo = (MUnitMasterSkill)unitMasterSkillMeta;
			return unitMasterSkillInfo;
		}
		else
		{
			return null;
		}
	}
	
	// returns null if there is no master skill in that slot id
	public MUnitMasterSkill GetPassiveSkill2()
	{
		if(pas2 > 0)
		{
			MetaManager unitMasterSkillMetaManager = GameLoader.Instance.MetaDataManager;
			MBaseObject unitMasterSkillMeta = unitMasterSkillMetaManager.GetMetaObject(pas2, "unit_master_skills");
			MUnitMasterSkill unitMasterSkillInfo = (MUnitMasterSkill)unitMasterSkillMeta;
			return unitMasterSkillInfo;
		}
		else
		{
			return null;
		}
	}
	
	// returns null if there is no master skill in that slot id
	public MUnitMasterSkill GetPassiveSkill3()
	{
		if(pas3 > 0)
		{
			MetaManager unitMasterSkillMetaManager = GameLoader.Instance.MetaDataManager;
			MBaseObject unitMasterSkillMeta = unitMasterSkillMetaManager.GetMetaObject(pas3, "unit_master_skills");
			MUnitMasterSkill unitMasterSkillInfo = (MUnitMasterSkill)unitMasterSkillMeta;
			return unitMasterSkillInfo;
		}
		else
		{
			return null;
		}
	}
	
	// returns null if there is no master skill in that slot id
	public MUnitMasterSkill GetPassiveSkill4()
	{
		if(pas4 > 0)
		{
			MetaManager unitMasterSkillMetaManager = GameLoader.Instance.MetaDataManager;
			MBaseObject unitMasterSkillMeta = unitMasterSkillMetaManager.GetMetaObject(pas4, "unit_master_skills");
			MUnitMasterSkill unitMasterSkillInfo = (MUnitMasterSkill)unitMasterSkillMeta;
			return unitMasterSkillInfo;
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Splits "afr" on ';', e.g. "12;18;24" gives [12, 18, 24]. A null afr throws, and an empty or
	/// non-numeric piece throws FormatException, including one left by a trailing ';'.
	/// </summary>
	public List<int> GetAttackFrameRates()
	{
		string[] frameRates = afr.Split(';');
		List<int> returnObject = new List<int>(frameRates.Length);
		foreach(string str in frameRates)
		{
			int frame = Convert.ToInt32(str);
			returnObject.Add(frame);
		}
		return returnObject;
	}
	
	public Texture GetIconThumbnailTexture()
	{
		UnitAssetService service = Service.Get<UnitAssetService>();
		
		Texture unit_icon_thumb = service.getAsset(ID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB) as Texture;
		return unit_icon_thumb;
	}
	
	public Texture GetBigFrameTexture()
	{
		Texture bigFrame = null;
		
		switch(UnitElement)
		{
		case enumUnitElement.eBLUE:
			bigFrame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_blue");
			break;
		case enumUnitElement.eGREEN:
			bigFrame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_green");
			break;
		case enumUnitElement.ePURPLE:
			bigFrame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_purple");
			break;
		case enumUnitElement.eRED:
			bigFrame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_red");
			break;
		case enumUnitElement.eYELLOW:
			bigFrame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_yellow");
			break;
		// An unknown element falls back to the blue frame so the UI still draws something.
		case enumUnitElement.eNoElement:// Error
			bigFrame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_bigframe_blue");
			break;
		}
		
		return bigFrame;
		
	}
	
	public Texture GetSmallFrameTexture()
	{
		Texture frame = null;
		
		switch(UnitElement)
		{
		case enumUnitElement.eBLUE:
			frame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
			break;
		case enumUnitElement.eGREEN:
			frame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_green");
			break;
		case enumUnitElement.ePURPLE:
			frame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_purple");
			break;
		case enumUnitElement.eRED:
			frame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_red");
			break;
		case enumUnitElement.eYELLOW:
			frame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_yellow");
			break;
		case enumUnitElement.eNoElement:// Error
			frame = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
			break;
		}
		
		return frame;
	}

	/// <summary>
	/// Elements not listed, including eNoElement, keep the gray default.
	/// </summary>
	public Color GetUnitColor()
	{
		Color col = F_GRAY;
		
		switch(UnitElement)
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
	
	/// <summary>
	/// Text uses Unity's stock colours except purple, which reuses the frame purple.
	/// </summary>
	public Color GetTextColor()
	{
		Color col = F_GRAY;
		
		switch(UnitElement)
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
	
	public Texture GetFullTexture()
	{
		// The id is zero-padded to four digits, e.g. 7 loads "Textures/UnitFull/0007".
		return Resources.Load<Texture>("Textures/UnitFull/"+_id.ToString("D4"));
	}
	
	public GameObject GetFullUnitPrefab()
	{
        UnitAssetService service = Service.Get<UnitAssetService>();

        GameObject prefab = service.getAsset(ID, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB) as GameObject;
		return prefab;

	}

    public Texture GetCircleThumbnail()
    {
        UnitAssetService service = Service.Get<UnitAssetService>();
        
        Texture thumbnail = service.getAsset(ID, UnitBundleLoader.UNIT_ASSET_TYPE.CIRCLE) as Texture;
        return thumbnail;
    }

    public override string getTableName()
    {
        return "unit_stats";
    }

    /// <summary>
    /// Returns only entries whose asset name is non-empty, keyed by asset type, mapping that name
    /// to the version for the current device type.
    /// </summary>
    public override Dictionary<string, Dictionary<string, int>> GetResourceListAndVersions()
    {
        Dictionary<string, Dictionary<string, int>> resourceVersionAndList = new Dictionary<string, Dictionary<string, int>>();
        string[] assetTypes = { "u" };

        for (int i = 0; i < assetTypes.Length; i++)
        {
            string resourceName = GetAssetNameForKey(assetTypes[i], "k");
            Dictionary<string, int> resourceList = new Dictionary<string, int>();
            if (!string.IsNullOrEmpty(resourceName))
            {
                int version = GetAssetVersionForKey(assetTypes[i], EvbeDorUtilities.GetDeviceTypeKey());
                resourceList.Add(resourceName, version);
                resourceVersionAndList.Add(assetTypes[i], resourceList);
            }
        }
        return resourceVersionAndList;
    }
}
