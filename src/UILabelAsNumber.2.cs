/*
 * Shows integralValue on the sibling UILabel as prefix, number and suffix, written at Start and on
 * every IntValue assignment; for example, prefix "x", value 5 and an empty suffix give "x5".
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UILabelAsNumber : MonoBehaviour
{
    private UILabel    label           = null;
    public int         integralValue   = 0;
    public string      prefix          = string.Empty;
    public string      suffix          = string.Empty;

    public int IntValue
    {
        get 
        {
            return integralValue;
        }
        set
        {
            integralValue = value;

            // The setter can run before Start has cached the label, so it fetches the label on
            // demand.
            if (label == null)
            {
                label = GetComponent<UILabel>();
            }

            if(label != null)
                label.text = prefix + integralValue.ToString() + suffix;
        }
    }

    // Use this for initialization
    void Start ()
    {
        label = GetComponent<UILabel>();
        if(label != null)
            label.text = prefix + integralValue.ToString() + suffix;
    }
}
