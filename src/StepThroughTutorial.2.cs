/*
 * Makes the UIButtonMessage on the same object call StepThru, which hides the current tutorial
 * popup and advances the tutorial one step.
 */
using UnityEngine;

public class StepThroughTutorial : MonoBehaviour {
    private TutorialController tutorialController;

	// Use this for initialization
	void Start () {
        tutorialController = FindObjectOfType(typeof(TutorialController)) as TutorialController;

        UIButtonMessage btnMessage = GetComponent<UIButtonMessage>();
        btnMessage.target = this.gameObject;
        btnMessage.functionName = "StepThru";
	}

    private void StepThru()
    {
        // The empty key hides only steps that have no string trigger.
        tutorialController.HideTutorialPopup();
        tutorialController.IncrementTutorialStepFromMessage();
    }
}
