/*
 * Loops a pointing arrow forever while enabled: each cycle snaps it back to its Awake position,
 * then in parallel moves it by displacement over elapseTime and fades its UIWidget alpha in and
 * out over the same time. Disabling sets the alpha to 0, so the arrow stays hidden until it is
 * enabled again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class PointingArrowAnimator : MonoBehaviour 
{
	private Vector3		startPosition			= Vector3.zero;
	private bool		m_isMoving				= false;

    [SerializeField]
    public Vector3 displacement = new Vector3(0, -1, 0);
    [SerializeField]
    public float elapseTime = 1.0f;
    [SerializeField]
    public iTween.EaseType m_easeType = iTween.EaseType.linear;

    // Captured in Awake, before the first OnEnable, so the first move begins from the placed position.
    void Awake()
    {
        startPosition = transform.localPosition;
    }

    // Use this for initialization
    void Start () 
	{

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
    /// Called by name from iTween's oncomplete, ending the wait loop in movementFlow; renaming it
    /// would leave that loop running forever.
    /// </summary>
    void onMovementComplete()
	{
		m_isMoving = false;
	}

    // ======================================================
    // Collection of tasks
    // ======================================================

    IEnumerator movementFlow()
    {
        iTween.MoveBy(gameObject, iTween.Hash(
            "easeType", m_easeType,
            "amount", displacement,
            "time", elapseTime,
            "oncomplete", "onMovementComplete"
            ));
		m_isMoving = true;

		while(m_isMoving)
		{
			yield return null;
		}        
	}

	IEnumerator mainFlow()
    {
		while(true)
		{
			// Resetting here keeps the relative MoveBy steps from adding up across cycles.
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
        float time = 0;
        while (time < elapseTime / 2.0f)
        {
            float deltaTime = Time.deltaTime;
            // Alpha rises linearly over the first half: with elapseTime 1, alpha is 0.5 at time
            // 0.25, and the second loop mirrors it back down to 0.
            updateAlpha((time) / (elapseTime / 2.0f));
            time += deltaTime;
            yield return null;
        }

        time = 0;
        while (time < elapseTime / 2.0f)
        {
            float deltaTime = Time.deltaTime;
            updateAlpha(1.0f - (time) / (elapseTime / 2.0f));
            time += deltaTime;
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

    void updateAlpha(float alpha)
    {
        // Alpha is clamped to 0..1 and is the only channel replaced; the widget's RGB is kept, and
        // a UIWidget must be on this object.
        alpha = Mathf.Clamp01(alpha);
        UIWidget widget = GetComponent<UIWidget>();
        widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, alpha);
    }
}
