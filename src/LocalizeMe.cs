/*
 * On Awake, writes the text looked up for the trimmed localizationEnum key into every UILabel
 * under this object, inactive ones included, optionally upper-cased and then passed through
 * ConstraintSize(0, 0).
 */
using System;
using UnityEngine;
using UnityExtensions;

public class LocalizeMe : MonoBehaviour
{
    public string localizationEnum;
    public bool toUpperCase;
    public bool isConstrain;

    void Awake()
    {
        foreach (UILabel label in GetComponentsInChildren<UILabel>(true))
        {
            if (label)
            {
                string localizedText = Text.Get(localizationEnum.Trim(), TextSubjectVerbAgreement.SINGULAR);
                label.text = toUpperCase ? localizedText.ToUpper() : localizedText;

                if (isConstrain)
                {
                    label.ConstraintSize(0, 0);
                }
            }
        }
    }
}
