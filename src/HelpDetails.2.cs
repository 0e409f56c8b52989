/*
 * Shows the tips of one help category in a scroll panel. Init sets the title, destroys any entries
 * left from a previous category, resets the scroll and starts PopulateGrid. PopulateGrid creates
 * one HelpContent per tip number and stacks the entries using each one's m_height. GetHelpTipList
 * maps a category to a fixed tip count and returns the numbers from 1 up to that count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HelpDetails : MonoBehaviour
{
	[SerializeField]
	private GameObject m_panel;

	[SerializeField]
	private UILabel m_titleLabel;

	[SerializeField]
	private GameObject m_background;

	private HelpAndTipsCategory m_category;

	public void Init(HelpAndTipsCategory category)
	{
		UILabel titleLabel = m_titleLabel;
		string titleKeyPrefix = "HELP_CATEGORY_TITLE_";
		int categoryNumber = (int)category;
		titleLabel.text = Text.Get(titleKeyPrefix + categoryNumber.ToString("d4"));
		m_titleLabel.transform.localScale = new Vector3(53f, 53f, 1f);
		m_titleLabel.ConstraintSize();
		if (m_panel.transform.childCount > 0)
		{
			foreach (Transform item in m_panel.transform)
			{
				// Object.Destroy takes effect at the end of the frame, so the old children still
				// exist when this reset runs.
				Object.Destroy(item.gameObject);
			}
			m_panel.GetComponent<UIDraggablePanel>().ResetPosition();
		}
		m_category = category;
		// m_category must be set before this point, because PopulateGrid reads the field rather
		// than taking a parameter.
		StartCoroutine("PopulateGrid");
	}

	private IEnumerator PopulateGrid()
	{
		List<int> helpTipList = GetHelpTipList(m_category);
		float currentY = 0f;
		foreach (int tipNumber in helpTipList)
		{
			GameObject original = Resources.Load("Info/HelpContent") as GameObject;
			GameObject helpContentPrefab = NGUITools.AddChild(m_panel, original);
			helpContentPrefab.GetComponent<HelpContent>().Init(m_category, tipNumber);
			Vector3 localPosition = default(Vector3);
			localPosition.x = 0f;
			localPosition.y = currentY;
			localPosition.z = 0f;
			helpContentPrefab.transform.localPosition = localPosition;
			// Entries step down by their m_height plus 30. For example, heights 100 and 80 give y
			// positions of 0, -130 and -240.
			currentY -= helpContentPrefab.GetComponent<HelpContent>().m_height + 30f;
		}
		// The reset waits for the end of the frame so that the new entries are included.
		yield return new WaitForEndOfFrame();
		m_panel.GetComponent<UIDraggablePanel>().ResetPosition();
		yield return null;
	}

	/// <summary>
	/// The counts are fixed here. A category not listed gets an empty list and therefore no
	/// entries; Social, for example, gives 1, 2, 3, 4.
	/// </summary>
	private List<int> GetHelpTipList(HelpAndTipsCategory category)
	{
		int count = 0;
		if (category == HelpAndTipsCategory.BattleRules)
		{
			count = 17;
		}
		else if (category == HelpAndTipsCategory.TeamManagement)
		{
			count = 5;
		}
		else if (category == HelpAndTipsCategory.BuildAndConstruct)
		{
			count = 1;
		}
		else if (category == HelpAndTipsCategory.Social)
		{
			count = 4;
		}
		else if (category == HelpAndTipsCategory.CustomerSupport)
		{
			count = 1;
		}
		else if (category == HelpAndTipsCategory.MoreTips)
		{
			count = 2;
		}
		List<int> result = new List<int>();
		for (int i = 1; i <= count; i++)
		{
			result.Add(i);
		}
		return result;
	}
}
