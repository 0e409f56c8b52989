/*
 * Limits an NGUI UIInput to digits with no leading zero by installing Validate as its
 * per-character validator at Start.
 */
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class AgeUIInputValidator : MonoBehaviour
{
    //------------------------------
    // on start
    //------------------------------
    void Start()
    {
        this.GetComponent<UIInput>().validator = Validate;
    }

    //------------------------------------------
    // Validate : digits only, no leading zero
    //------------------------------------------
    char Validate(string text, char ch)
    {
        // Returning '\0' rejects the character. A 0 is refused only while the field is empty, so
        // "05" cannot start but "10" is accepted.
        if (ch == '0'
            && text.Length == 0)
        {
            return '\0';
        }
        if (ch >= '0' && ch <= '9')
        {
            return ch;
        }
        return '\0';
    }
}
