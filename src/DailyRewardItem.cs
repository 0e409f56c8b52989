/*
 * Shows one day in the thirty-day calendar. SetData takes the type, a meta object, the day number
 * and a claimed flag, shows the claimed mark when the flag is true, then LoadTexture sets the icon
 * and the frame. Icons come from fixed Resources paths per type, from the evolution material ID,
 * or, for units, from an async thumbnail load behind a polling popup. Only type 5 gets the gold
 * frame; every other type gets silver.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class DailyRewardItem : MonoBehaviour {

	[SerializeField] private UITexture m_texture;
	[SerializeField] private UITexture m_frame;
	[SerializeField] private UILabel m_daycount;
	[SerializeField] private GameObject m_claimed;

	private object m_objectData;
	private int m_type;

	void LoadTexture()
	{
		if (m_texture == null || m_type == (int)MDailyLoginReward.DailyLoginRewardType.None)
		{
			return;
		}
		Texture tex = null;
		string texName = string.Empty;

		D.Log("Object type: " + m_type);
		switch (m_type)
		{
		case (int)MDailyLoginReward.DailyLoginRewardType.Gold:                                       //  Gold
			texName = "Textures/Generic/icon_coin";
			tex = Resources.Load<Texture>(texName);
			break;

		case (int)MDailyLoginReward.DailyLoginRewardType.SocialPoints:                                       //  Social Points
			texName = "Textures/Generic/icon_social";
			tex = Resources.Load<Texture>(texName);
			break;

		// Types 3 and 4 leave tex null, so a null texture is set below.
		case (int)MDailyLoginReward.DailyLoginRewardType.Item:
			break;
				
		case (int)MDailyLoginReward.DailyLoginRewardType.Material:
			break;
					
		case (int)MDailyLoginReward.DailyLoginRewardType.Diamonds:                                       //  Xe
			texName = "Textures/Generic/icon_premium";
			tex = Resources.Load<Texture>(texName);
			break;
					
		case (int)MDailyLoginReward.DailyLoginRewardType.Unit:                                       //  Unit:
			// The payload here is an MUnit meta object, unlike the Unit instance the chest item
			// casts to.
			this.StartTask(LoadTexture(tex, ((MUnit)m_objectData).ID));
			break;

		case (int)MDailyLoginReward.DailyLoginRewardType.EvolutionMaterial:      //  Evolution Material
			if(m_objectData != null)
			{
				texName = "Textures/EvolveMatThumbnails/" + ((MEvolutionMaterial)m_objectData).ID.ToString();
				tex = Resources.Load<Texture>(texName);
			}
			break;
		
		case (int)MDailyLoginReward.DailyLoginRewardType.Energy:
			texName = "Textures/Generic/icon_energy";
			tex = Resources.Load<Texture>(texName);
			break;
		
		case (int)MDailyLoginReward.DailyLoginRewardType.HeroPower:      // Hero Power
			texName = "Textures/Generic/icon_heropower";
			tex = Resources.Load<Texture>(texName);
			break;
		}

		if(m_type != (int)MDailyLoginReward.DailyLoginRewardType.Unit)
		{
			m_texture.SetTexture(tex);
		}

		if(m_type == (int)MDailyLoginReward.DailyLoginRewardType.Diamonds && m_frame != null)
		{
			texName = "Textures/UnitUIFrame/frame_gold";
			m_frame.SetTexture(Resources.Load<Texture>(texName));
		}
		else
		{
			texName = "Textures/UnitUIFrame/frame_silver";
			m_frame.SetTexture(Resources.Load<Texture>(texName));
		}
	}

	IEnumerator LoadTexture(Texture tex, uint id)
	{
		EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
		
		UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();
		// The bundle loads only if it is missing. The texture is set after HidePolling, and only
		// if the payload is still there.
		if (!unit_loader.isUnitLoaded(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
		{
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false)).UntilDone;
		}
		
		EvbeDor.Service.Get<PopupService>().HidePolling();
		
		if(m_texture != null && m_objectData != null)
		{
			m_texture.SetTexture(((MUnit)m_objectData).GetIconThumbnailTexture());
		}
		yield return null;
	}
	//--------------METHODS------------------//
	public void SetData(params object[] data)
	{
		if(data == null)
		{
			return;
		}
		gameObject.SetActive(true);
		m_type = (int)data[0];
		m_objectData = data[1];
		m_daycount.text = ((int)data[2]).ToString();
		// A false flag leaves m_claimed as it was, whereas SetClaim sets it either way.
		if((bool)data[3])
		{
			m_claimed.SetActive(true);
		}
		LoadTexture();
	}

	/// <summary>
	/// DailyRewardList.Claim uses this to mark today's day.
	/// </summary>
	public void SetClaim(bool value)
	{
		m_claimed.SetActive(value);
	}
}
