/*
 * Lifts the age input 200 units while it is selected and puts it back when it is deselected, so it
 * stays in view while typing. On deselect, the confirm button is shown only if the input holds
 * text.
 */
using UnityEngine;

public class setPlayerAgeValue : MonoBehaviour
{
    float originalX;
    float originalY;
    UIInput input;

	public GameObject confirmButton;

	public setPlayerAgeValue()
	{
	}

	#region Unity methods

    void Awake()
    {
        originalX = gameObject.transform.localPosition.x;
        originalY = gameObject.transform.localPosition.y;
        input = gameObject.GetComponent<UIInput>();
        // Needs a UIInput on the same object; Awake subscribes once and nothing here unsubscribes.
        input.onSelected += onSelected;
    }

    void onSelected(bool selected)
    {
        if (selected)
        {
            gameObject.transform.localPosition = new Vector3(originalX, originalY + 200);
        }
        else
        {
            gameObject.transform.localPosition = new Vector3(originalX, originalY);
			confirmButton.SetActive(!string.IsNullOrEmpty(input.text));
		}
    }

	private void OnInputChanged(UIInput input)
	{
		confirmButton.SetActive(!string.IsNullOrEmpty(input.text));
	}

	#endregion

}
