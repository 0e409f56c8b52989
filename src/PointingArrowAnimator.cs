/*
 * Loops a pointing arrow. Each round it snaps back to its starting local position, then moves by
 * displacement over elapseTime. Meanwhile its UIWidget alpha fades in over the first half and out
 * over the second. Movement and fade run side by side in a ParallelTasks group, and a round ends
 * when both are done. Disabling the component sets the alpha to 0.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using Debug = D;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityExtensions;

public class PointingArrowAnimator : MonoBehaviour
{
    [SerializeField]
    public Vector3 displacement = new Vector3(0,-1,0);
    
    [SerializeField]
    public float elapseTime = 1f;

    [SerializeField]
    public iTween.EaseType m_easeType = iTween.EaseType.linear;

    private Vector3 startPosition;
    private bool m_isMoving = false;

    // Use this for initialization
    void Awake()
    {
        // Captured once in Awake so every round restarts from the same place, even after the
        // object was disabled mid-move.
        startPosition = transform.localPosition;
    }
    void OnEnable()
    {
        this.StartTask(mainFlow());
    }

    void OnDisable()
    {
        updateAlpha(0);
    }

    /// <summary>
    /// iTween calls this by name through its oncomplete message; movementFlow waits until it runs.
    /// </summary>
    void onMovementComplete()
    {
        m_isMoving = false;
    }

    IEnumerator movementFlow()
    {
        iTween.MoveBy(this.gameObject,
                      iTween.Hash("easeType", m_easeType,
                                  "amount", displacement,
                                  "time", elapseTime,
                                  "oncomplete", "onMovementComplete"));

        m_isMoving = true;

        while (m_isMoving)
        {
            yield return null;
        }
    }

    IEnumerator mainFlow()
    {

        while (true)
        {
            // MoveBy is relative, so without this reset the arrow would drift a further
            // displacement every round.
            transform.localPosition = startPosition;
            
            ParallelTasks mainTask = new ParallelTasks(this);

            mainTask.addTask(movementFlow());

            mainTask.addTask(fadeFlow());

            mainTask.Start();

            yield return mainTask.UntilDone;
        }
    }
            
    IEnumerator fadeFlow()
    {
        float time =0;
        //Fade in
        while (time < elapseTime / 2)
        {
            float dt = Time.deltaTime;
            // Alpha rises from 0 toward 1 across elapseTime / 2; with elapseTime 1 it reaches 0.5
            // after 0.25 seconds.
            updateAlpha(time/(elapseTime/2));
            time += dt;

            yield return null;
        }

        //Fade Out
        time = 0;
        while (time < elapseTime / 2)
        {
            float dt = Time.deltaTime;
            updateAlpha(1 - (time / (elapseTime / 2)));
            time += dt;

            yield return null;
        }   
    }

    IEnumerator changeAlphaFlow()
    {
        while (true)
        {
            yield return this.StartTask(fadeFlow()).UntilDone;
        }
    }

    /// <summary>
    /// Keeps the widget's colour and changes only its transparency, clamped to 0..1; needs a
    /// UIWidget on the same object.
    /// </summary>
    void updateAlpha(float alpha)
    {
        alpha = Mathf.Clamp01(alpha);
        UIWidget widget = this.GetComponent<UIWidget>();

        widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, alpha);
    }
}
