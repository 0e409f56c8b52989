/*
 * Greys out and switches off the exit control of the skill confirmation popup when this
 * component's object wakes up. The popup is looked up once, in Awake, by its full hierarchy path,
 * and nothing happens if that path is missing from the scene. Four button component types are
 * searched in turn, inactive children included, and each one on an object whose name contains
 * "Exit" is disabled.
 */
using UnityEngine;

public class DisableCancelOnTutorial : MonoBehaviour {

	// Use this for initialization
	void Awake () {
        // The path starts at the scene root, so renaming or moving any object along it makes Find
        // return null and skips all of the work below.
        GameObject confirmPopup = GameObject.Find("/UI Root (Options)/Camera/Anchor - Popups/Panel - SkillConfirm");
        if (confirmPopup)
        {
            UIButtonColor[] buttonColors = confirmPopup.GetComponentsInChildren<UIButtonColor>(true);
            foreach (UIButtonColor buttonColor in buttonColors)
            {
                // The name test is a case-sensitive substring match, so any child whose name
                // merely contains "Exit" is affected too.
                if (buttonColor.transform.name.Contains("Exit"))
                {
                    // The color component is switched off before every widget under it is tinted
                    // to 70 percent grey at 70 percent alpha.
                    buttonColor.enabled = false;
                    UIWidget[] widgets = buttonColor.GetComponentsInChildren<UIWidget>(true);
                    foreach (UIWidget w in widgets)
                    {
                        w.color = new Color(0.7f, 0.7f, 0.7f, 0.7f);
                    }
                }
            }

            UIButtonSound[] buttonSounds = confirmPopup.GetComponentsInChildren<UIButtonSound>(true);
            foreach (UIButtonSound buttonSound in buttonSounds)
            {
                if (buttonSound.transform.name.Contains("Exit"))
                {
                    buttonSound.enabled = false;
                }
            }

            UIImageButton[] imageButtons = confirmPopup.GetComponentsInChildren<UIImageButton>(true);
            foreach (UIImageButton imageButton in imageButtons)
            {
                if (imageButton.transform.name.Contains("Exit"))
                {
                    imageButton.enabled = false;
                }
            }

            UIButtonMessage[] buttonMessages = confirmPopup.GetComponentsInChildren<UIButtonMessage>(true);
            foreach (UIButtonMessage buttonMessage in buttonMessages)
            {
                if (buttonMessage.transform.name.Contains("Exit"))
                {
                    buttonMessage.enabled = false;
                }
            }
        }
	}
}
