/*
 * Pages through a multi-page information popup. Each m_panelArray entry is the panel for one
 * category, and its children are pages named "1", "2" and so on. Awake hides every panel and
 * leaves only page "1" active in each. Init shows the panel for the chosen category and counts its
 * pages, and Next moves to the page with the next number or closes after the last one, then runs
 * the optional callback.
 */
using UnityEngine;
using UnityExtensions;

public class InformationPopupHandler : MonoBehaviour
{
	public InformationPopupHandler() {}

	#region Editor parameters	
	
	[SerializeField] private InformationPopupCategory m_category;
	[SerializeField] private GameObject[] m_panelArray;
	[SerializeField] private int m_currentPage;
	[SerializeField] private int m_totalPage;

	#endregion
	
	private GalnovoAction m_onCloseCallback;

	private void Awake()
	{
		foreach (var tutorialPanel in m_panelArray)
		{
			foreach (Transform subPanel in tutorialPanel.transform)
			{
				if (subPanel.name == "1")
				{
					subPanel.gameObject.SetActive(true);
				}
				else
				{
					subPanel.gameObject.SetActive(false);
				}
			}
			tutorialPanel.SetActive(false);
		}
	}

	public void Init(InformationPopupCategory category, GalnovoAction onCloseCallback)
	{
		m_onCloseCallback = onCloseCallback;
		m_category = category;
		m_currentPage = 1;
		// The category value is used as an array index, so m_panelArray must follow the enum
		// order; the page count is the child count, so with 3 children, Next on page 3 gives 4 > 3
		// and closes.
		m_totalPage = m_panelArray[(int)category].transform.childCount;
		m_panelArray[(int)category].SetActive(true);
	}

	private void OnNextButtonClicked()
	{
		m_currentPage++;

		if (m_currentPage > m_totalPage)
		{
			OnCloseButtonClicked();
		}
		else
		{
			// Pages are matched by name, not by position, so a child whose name isn't its number
			// is never shown.
			foreach (Transform subPanel in m_panelArray[(int)m_category].transform)
			{
				if (subPanel.name == m_currentPage.ToString())
				{
					subPanel.gameObject.SetActive(true);
				}
				else
				{
					subPanel.gameObject.SetActive(false);
				}
			}
		}
	}

	private void OnCloseButtonClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		// The callback runs after the popup is closed and may be null.
		if (m_onCloseCallback != null)
		{
			m_onCloseCallback.InvokeEvent();
		}
	}
}
