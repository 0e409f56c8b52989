/*
 * Drives the background through the scene's EnvironmentController. Start finds the first one in
 * the scene. Update does nothing while it is moving, and otherwise calls StartMoving(false) each
 * frame for as long as startMoving is set.
 */
using UnityEngine;
public class BGWorkspaceController : MonoBehaviour
{
    EnvironmentController bgController;

    public int startNode;       // start node index

    bool startMoving;

    //-----------------------------------
    // functin Start
    //-----------------------------------
    void Start()
    {
        bgController = FindObjectOfType(typeof(EnvironmentController)) as EnvironmentController;
    }
    void Update()
    {
        if (bgController.IsMoving() == true)
        {
            // if still moving, don't allow to start node animation
            return;
        }
        else if (startMoving)
        {
            bgController.StartMoving(false);
        }
    }
    //------------------------------------------------------------------------------
    // functin OnGUI
    //------------------------------------------------------------------------------
    void OnGUI()
    {
        // Sizes scale from a 480 pixel wide reference: a 960 pixel wide screen gives widthMod 2
        // and buttons of 200 by 160.
        float widthMod = Screen.width / 480.0f;
        float buttonWidth = 100.0f * widthMod;
        float buttonHeight = 80.0f * widthMod;
    }
}
