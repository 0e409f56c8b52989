/*
 * Moves the input field up 250 units while it is selected and back to its Awake position when
 * deselected. The confirm button stays active only while the input text is non-empty.
 */
using UnityEngine;

public class setPlayerAgeValue : MonoBehaviour {

    private float originalX;
    private float originalY;
    private UIInput input;
    public GameObject confirmButton;

    void Awake() {
        originalX = transform.localPosition.x;
        originalY = transform.localPosition.y;
        input = gameObject.GetComponent<UIInput>();
        input.onSelected += onSelected;
    }

    void onSelected(bool selected) {
        if(selected == true) {
            transform.localPosition = new Vector3(originalX, originalY + 250);
        }
        else {
            transform.localPosition = new Vector3(originalX, originalY);
            if(!string.IsNullOrEmpty(input.text)) {
                confirmButton.SetActive(true);
            }
            else {
                confirmButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The parameter shadows the input field; this runs the same non-empty check as on deselect.
    /// </summary>
    void OnInputChanged(UIInput input) {
        if (!string.IsNullOrEmpty(input.text)) {
            confirmButton.SetActive(true);
        }
        else {
            confirmButton.SetActive(false);
        }
    }
}
