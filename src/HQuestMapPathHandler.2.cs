/*
 * Moves its game object a given fraction of the way along the iTween path registered as "MapPath",
 * and exposes its local height negated.
 */
using Rcserilization.ConfigData;
using UnityEngine;

public class HQuestMapPathHandler : MonoBehaviour
{
    public HQuestMapPathHandler()
    {
    }

    public float y
    {
        get
        {
            return -gameObject.transform.localPosition.y;
        }
    }
    void Awake()
    {
    }

    public void SetPosition(float percent)
    {
        if (iTweenPath.GetPath("MapPath") == null)
            return;
        iTween.PutOnPath(gameObject, iTweenPath.GetPath("MapPath"), percent);
    }
}
