/*
 * At Start, gathers the box colliders under the child named "0" and sets them, two buttons and the
 * squad arrows from the current TutorialService state. The service is fetched in Awake, which
 * Unity runs before Start, so Init can rely on it. These settings are applied once; later state
 * changes in the scene are not picked up.
 */
using UnityEngine;
using UnityExtensions;


/// <summary>
/// Locks the squad edit screen during squad setup so only the slot named "3" takes a tap; the squad
/// arrows stay hidden until the tutorial is complete, keeping the player on the first squad.
/// </summary>
public class SquadEditTutorial : MonoBehaviour
{
	[SerializeField]
	private GameObject[] m_arrows;
    [SerializeField]
    private UIButton[] m_buttons;
    private BoxCollider[] m_colliders;
    private TutorialService m_service;

    private void Awake()
    {
        m_service = EvbeDor.Service.Get<TutorialService>();
    }

    /// <summary>
    /// Besides calling the button's own enable, tints its Background sprite and Label grey when off
    /// and white when on; missing children are skipped, but the button itself must not be null.
    /// </summary>
    private void SetButtonEnable(UIButton btn, bool value)
    {
        btn.SetButtonEnable(value);
        if (!value)
        {
            Transform bg = btn.transform.Find("Background");
            if (bg != null)
                bg.GetComponent<UISprite>().color = Color.grey;
            bg = btn.transform.Find("Label");
            if (bg != null)
                bg.GetComponent<UILabel>().color = Color.grey;
        }
        else
        {
            Transform bg = btn.transform.Find("Background");
            if (bg != null)
                bg.GetComponent<UISprite>().color = Color.white;
            bg = btn.transform.Find("Label");
            if (bg != null)
                bg.GetComponent<UILabel>().color = Color.white;
        }
    }

    private void SetArrowActive(bool value)
    {
		foreach (GameObject arrow in m_arrows)
		{
			arrow.SetActive(value);
		}
    }

    private void SetColliderActive(bool value)
    {
		foreach (BoxCollider col in m_colliders)
		{
			col.enabled = value;
		}
    }

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        Transform trans = transform.FindChild("0");
        // GetComponentsInChildren without true skips colliders on inactive objects, so those are
        // never toggled here.
        m_colliders = trans.GetComponentsInChildren<BoxCollider>();

        if (m_service.TutorialComplete)
        {
            SetArrowActive(true);
        }
        else
        {
            SetArrowActive(false);
        }
        if (m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
        {
			SetColliderActive(false);
            // m_buttons needs at least two entries; the first two are greyed out.
            SetButtonEnable(m_buttons[0], false);
            SetButtonEnable(m_buttons[1], false);
            foreach (BoxCollider col in m_colliders)
            {
                if (col.gameObject.name == "3")
                {
                    col.enabled = true;
                }
            }
        }
        else
        {
            SetColliderActive(true);
            SetButtonEnable(m_buttons[0], true);
            SetButtonEnable(m_buttons[1], true);
        }
    }
}
