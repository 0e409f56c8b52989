/*
 * Fires the "Start" trigger on this GameObject's Animator, which is cached in Start, whenever
 * StartAnimation is called, for example by a button message.
 */
using UnityEngine;

public class AnimationTrigger : MonoBehaviour
{
    private Animator animController;

    //------------------------------
    // on start
    //------------------------------
    void Start()
    {
        animController = GetComponent<Animator>();
    }
    void Update()
    {
    }

    //---------------------------------------------
    // button message
    //---------------------------------------------
    public void StartAnimation()
    {
        animController.SetTrigger("Start");
    }
}
