/*
 * Makes this object's NGUI button close the current tutorial popup and advance to the next
 * tutorial step when clicked.
 */
using UnityEngine;

public class StepThroughTutorial : MonoBehaviour 
{
    private TutorialController tutorialController;

	// Use this for initialization
	void Start() 
    {
        tutorialController = FindObjectOfType(typeof(TutorialController)) as TutorialController;
        UIButtonMessage msgButton = GetComponent<UIButtonMessage>();
        msgButton.target = gameObject;
        msgButton.functionName = "StepThru";
	}

    /// <summary>
    /// The popup is hidden with an empty key, so it only closes steps that have no stringTrigger.
    /// </summary>
    void StepThru()
    {
        tutorialController.HideTutorialPopup();
        tutorialController.IncrementTutorialStepFromMessage();
    }
}
