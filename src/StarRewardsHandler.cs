/*
 * Builds the after-battle reward row from the player's battleData when the popup wakes. Materials
 * and units are grouped by id, so duplicates show as one node with a count. Fixed icons follow for
 * hero power, social points, premium currency and coins, each only when positive. Every entry is a
 * clone of the hidden template, parented beside it, and the finished list is placed symmetrically
 * around the template's position.
 */
using System.Collections.Generic;
using UnityEngine;

public class StarRewardsHandler : MonoBehaviour {

	[SerializeField]
	private GameObject m_reward_node;

	BattleData m_battle;
	/// <summary>
	/// Counts per metadata id, e.g. three materials with the same ID give one entry with value 3.
	/// </summary>
	Dictionary<uint,int> m_unit_stack;
	Dictionary<uint,int> m_mat_stack;

	/// <summary>
	/// Horizontal step between reward nodes; the layouts use whole multiples of it.
	/// </summary>
	private readonly Vector3 OFFSET_REWARD_NODE = new Vector3(50f,0f,0f);

	private void Awake()
	{
		// The template is hidden so only clones show. With no battle data, nothing else is built.
		m_reward_node.SetActive(false);
		m_battle = GameUtility.GetGamePlayer().battleData;
		m_unit_stack = new Dictionary<uint, int>();
		m_mat_stack = new Dictionary<uint, int>();

		int count = 0;
		List<GameObject> node_list = new List<GameObject>();

		if(m_battle != null)
		{
			if(m_battle.sg_materials_gained!= null && m_battle.sg_materials_gained.Count > 0)
			{
				foreach(var mat in m_battle.sg_materials_gained)
				{
					// The first sighting of an id adds it with count 1 and later ones increment
					// it, so each distinct id yields at most one node.
					if(!m_mat_stack.ContainsKey(mat.ID))
					{
						m_mat_stack.Add(mat.ID,1);
						count++;
					}
					else
					{
						m_mat_stack[mat.ID]++;
					}
				}

				foreach(var stack in m_mat_stack)
				{
					// A stack whose metadata lookup returns null is skipped and gets no node.
					MEvolutionMaterial mat_evo = (MEvolutionMaterial)EvbeDor.GameLoader.Instance.MetaDataManager.GetMetaObject(stack.Key,"evo_material_list");
					if(mat_evo != null)
					{
						Texture mat_texture = mat_evo.GetMaterialTexture() as Texture;
						GameObject node = UnityEngine.GameObject.Instantiate(m_reward_node) as GameObject;
						node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = stack.Value.ToString();
						node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = mat_texture;
						node.transform.parent = m_reward_node.transform.parent;
						// Scale is reset to one after reparenting so every clone matches the
						// template's size under the shared parent.
						node.transform.localScale = Vector3.one;
						node.SetActive(true);
						node_list.Add(node);
					}
				}
			}

			//units
			if(m_battle.sg_units_gained!= null && m_battle.sg_units_gained.Count > 0)
			{
				foreach(Unit u in m_battle.sg_units_gained)
				{
					// Units are grouped by their meta unit ID rather than by instance, so two
					// copies of the same unit show as one node labelled 2.
					if(!m_unit_stack.ContainsKey(u.getMetaUnit().ID))
					{
						m_unit_stack.Add(u.getMetaUnit().ID,1);
						count++;
					}
					else
					{
						m_unit_stack[u.getMetaUnit().ID]++;
					}
				}
				
				foreach(var stack in m_unit_stack)
				{
					D.Log("Getting unit: " + stack.Key);
					MUnit unit = (MUnit)EvbeDor.GameLoader.Instance.MetaDataManager.GetMetaObject(stack.Key,"unit_stats");
					if(unit != null)
					{
						Texture unit_texture = unit.GetIconThumbnailTexture() as Texture;
						GameObject node = UnityEngine.GameObject.Instantiate(m_reward_node) as GameObject;
						node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = stack.Value.ToString();
						node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = unit_texture;
						node.transform.parent = m_reward_node.transform.parent;
						node.transform.localScale = Vector3.one;
						node.SetActive(true);
						node_list.Add(node);
					}
				}
			}

			// Each of these four icons is loaded from Resources. The order in which entries are
			// added decides their slot in the layout below.
			if(m_battle.sg_hero_power > 0)
			{
				GameObject node = UnityEngine.GameObject.Instantiate(m_reward_node) as GameObject;
				node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = m_battle.sg_hero_power.ToString();
				node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_heropower");
				node.transform.parent = m_reward_node.transform.parent;
				node.transform.localScale = Vector3.one;
				node.SetActive(true);
				node_list.Add(node);
			}

			if(m_battle.sg_social_points > 0)
			{
				GameObject node = UnityEngine.GameObject.Instantiate(m_reward_node) as GameObject;
				node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = m_battle.sg_social_points.ToString();
				node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_social");
				node.transform.parent = m_reward_node.transform.parent;
				node.transform.localScale = Vector3.one;
				node.SetActive(true);
				node_list.Add(node);
			}

			if(m_battle.sg_diamonds_gained > 0)
			{
				GameObject node = UnityEngine.GameObject.Instantiate(m_reward_node) as GameObject;
				node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = m_battle.sg_diamonds_gained.ToString();
				node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
				node.transform.parent = m_reward_node.transform.parent;
				node.transform.localScale = Vector3.one;
				node.SetActive(true);
				node_list.Add(node);
			}

			if(m_battle.sg_coins_gained > 0)
			{
				GameObject node = UnityEngine.GameObject.Instantiate(m_reward_node) as GameObject;
				node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = m_battle.sg_coins_gained.ToString();
				node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_coin");
				node.transform.parent = m_reward_node.transform.parent;
				node.transform.localScale = Vector3.one;
				node.SetActive(true);
				node_list.Add(node);
			}

			// Spacing is in multiples of OFFSET_REWARD_NODE from the template. Three nodes sit at
			// x +100, 0 and -100; four sit at +150, +50, -50 and -150; a list longer than five
			// is spread the same way, two steps apart.
			if(node_list.Count == 1)
				node_list[0].transform.localPosition = m_reward_node.transform.localPosition;
			else if(node_list.Count == 2)
			{
				node_list[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE;
				node_list[1].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE;
			}
			else if(node_list.Count == 3)
			{
				node_list[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE*2;
				node_list[1].transform.localPosition = m_reward_node.transform.localPosition;
				node_list[2].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE*2;
			}
			else if(node_list.Count == 4)
			{
				node_list[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE*3;
				node_list[1].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE;
				node_list[2].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE;
				node_list[3].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE*3;
			}
			else if(node_list.Count == 5)
			{
				node_list[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE*4;
				node_list[1].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE*2;
				node_list[2].transform.localPosition = m_reward_node.transform.localPosition;
				node_list[3].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE*2;
				node_list[4].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE*4;
			}
			else
			{
				for(int i = 0; i < node_list.Count; i++)
					node_list[i].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE*(node_list.Count - 1 - 2*i);
			}

		}
	}

	/// <summary>
	/// Closes the topmost popup, passing false.
	/// </summary>
	private void OnCloseClicked()
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
	}

}
