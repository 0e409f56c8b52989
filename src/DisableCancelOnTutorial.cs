/*
 * Greys out and deactivates the Exit button of the skill confirm popup while this object exists,
 * so the player cannot back out of a skill during the tutorial. On Awake it finds the panel by its
 * full hierarchy path. It then switches off, by component type, each NGUI button behaviour on any
 * child whose name contains "Exit", including inactive children. If the panel is missing, nothing
 * changes.
 */
using UnityEngine;

public class DisableCancelOnTutorial : MonoBehaviour 
{
	// Use this for initialization
	void Awake()
	{
        GameObject skillConfirmPanel = GameObject.Find("/UI Root (Options)/Camera/Anchor - Popups/Panel - SkillConfirm");
        if (skillConfirmPanel)
        {
            UIButtonColor[] buttonColors = skillConfirmPanel.GetComponentsInChildren<UIButtonColor>(true);

            foreach (var buttonColor in buttonColors)
            {
                if (buttonColor.transform.name.Contains("Exit"))
                {
                    buttonColor.enabled = false;
                    UIWidget[] widgets = buttonColor.GetComponentsInChildren<UIWidget>(true);

                    foreach (var widget in widgets)
                    {
                        // Each widget under an Exit button is tinted to 70 percent grey at 70
                        // percent opacity, which shows the button as unavailable.
                        widget.color = new Color(0.7f, 0.7f, 0.7f, 0.7f);
                    }
                }
            }

            UIButtonSound[] buttonSounds = skillConfirmPanel.GetComponentsInChildren<UIButtonSound>(true);

            foreach (var buttonSound in buttonSounds)
            {
                if (buttonSound.transform.name.Contains("Exit"))
                {
                    buttonSound.enabled = false;
                }
            }

            UIImageButton[] imageButtons = skillConfirmPanel.GetComponentsInChildren<UIImageButton>(true);

            foreach (var imageButton in imageButtons)
            {
                if (imageButton.transform.name.Contains("Exit"))
                {
                    imageButton.enabled = false;
                }
            }

            UIButtonMessage[] ButtonMessages = skillConfirmPanel.GetComponentsInChildren<UIButtonMessage>(true);

            foreach (var ButtonMessage in ButtonMessages)
            {
                if (ButtonMessage.transform.name.Contains("Exit"))
                {
                    ButtonMessage.enabled = false;
                }
            }
        }
	}
}
