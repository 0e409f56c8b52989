/*
 * Shows one chest's prize. SetData takes the type, a payload object and an amount, then
 * LoadTexture picks an icon and amount text for that type. Most types load a fixed icon from
 * Resources. Evolution materials build the icon path from the material ID, and units load their
 * thumbnail asynchronously behind a polling popup. Type 0 or a missing texture field skips
 * everything.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class DailyLoginRewardItem : MonoBehaviour {

	[SerializeField] private UITexture m_texture;
	[SerializeField] private UILabel m_amount;
	
	private object m_objectData;
	private int m_type;
	private int m_amt;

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
		// Only Gold is shortened through GameUtility.ShortenNumberString; the other types print
		// the raw number.
		case (int)MDailyLoginReward.DailyLoginRewardType.Gold:                                       //  Gold
			texName = "Textures/Generic/icon_coin";
			tex = Resources.Load<Texture>(texName);
			if(m_amount != null)
			{
				m_amount.text = GameUtility.ShortenNumberString(m_amt, 1);
			}
			break;

		case (int)MDailyLoginReward.DailyLoginRewardType.SocialPoints:                                       //  Social Points
			texName = "Textures/Generic/icon_social";
			tex = Resources.Load<Texture>(texName);
			if(m_amount != null)
			{
				m_amount.text = m_amt.ToString();
			}
			break;

		case (int)MDailyLoginReward.DailyLoginRewardType.Diamonds:                                       //  Xe
			texName = "Textures/Generic/icon_premium";
			tex = Resources.Load<Texture>(texName);
			if(m_amount != null)
			{
				m_amount.text = m_amt.ToString();
			}
			break;
					
		// The unit thumbnail is set inside the coroutine, so tex stays null here and the shared
		// SetTexture below is skipped for this type.
		case (int)MDailyLoginReward.DailyLoginRewardType.Unit:                                       //  Unit:
			this.StartTask(LoadTexture(tex, ((Unit)m_objectData).unit_id));
			if(m_amount != null)
			{
				m_amount.text = m_amt.ToString();
			}
			break;

		case (int)MDailyLoginReward.DailyLoginRewardType.EvolutionMaterial:      //  Evolution Material
			if(m_objectData != null)
			{
				texName = "Textures/EvolveMatThumbnails/" + ((EvolutionItem)m_objectData).getEvolutionMaterial().ID.ToString();
				tex = Resources.Load<Texture>(texName);
				if(m_amount != null)
				{
					m_amount.text = m_amt.ToString();
				}
			}
			break;
		
		case (int)MDailyLoginReward.DailyLoginRewardType.Energy:
			texName = "Textures/Generic/icon_energy";
			tex = Resources.Load<Texture>(texName);
			if(m_amount != null)
			{
				m_amount.text = m_amt.ToString();
			}
			break;
		
		case (int)MDailyLoginReward.DailyLoginRewardType.HeroPower:      // Hero Power
			texName = "Textures/Generic/icon_heropower";
			tex = Resources.Load<Texture>(texName);
			if(m_amount != null)
			{
				m_amount.text = m_amt.ToString();
			}
			break;
		}

		// Types with no case reach here with tex still null, so a null texture is set.
		if(m_type != (int)MDailyLoginReward.DailyLoginRewardType.Unit)
		{
			m_texture.SetTexture(tex);
		}
	}

	IEnumerator LoadTexture(Texture tex, uint id)
	{
		EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
		
		UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();
		// The thumbnail bundle is fetched only when it isn't loaded yet, and the polling popup
		// stays up until that finishes.
		if (!unit_loader.isUnitLoaded(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false)).UntilDone;
		}
		
		EvbeDor.Service.Get<PopupService>().HidePolling();
		
		if(m_texture != null && m_objectData != null)
		{
			m_texture.SetTexture(((Unit)m_objectData).GetIconThumbnailTexture());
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
		// The expected order is type, payload, amount, as DailyLoginRewardList.PopulateData builds
		// it. The casts throw if the boxed values are not ints.
		m_type = (int)data[0];
		m_objectData = data[1];
		m_amt = (int)data[2];
		LoadTexture();
	}
}
