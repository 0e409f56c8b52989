/*
 * Holds the label of the server-waiting popup and sets its text through SetLocalizedText.
 */
using UnityEngine;
using UnityExtensions;

public class PollingHandler : MonoBehaviour
{
    [SerializeField]
    UILabel m_connectServerTextLabel;

    void Awake()
    {
    }

    public void SetPollingText(string text)
    {
        m_connectServerTextLabel.SetLocalizedText(text);
    }
}
