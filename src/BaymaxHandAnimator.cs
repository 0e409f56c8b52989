/*
 * Makes the object bob by a fixed offset with an iTween ping-pong loop while enabled, and snaps it
 * back to its recorded local position when disabled.
 */
using UnityEngine;

public class BaymaxHandAnimator : MonoBehaviour
{
	Vector3 startPosition;
    [SerializeField]
    public Vector3 displacement = new Vector3(0.0f, -0.1f, 0.0f);
    [SerializeField]
    public float elapseTime = 0.25f;
    [SerializeField]
    public iTween.EaseType m_easeType = iTween.EaseType.easeInSine;

    void Start()
    {
	// The position captured here is what OnDisable restores.
	startPosition = transform.localPosition;
    }

    void OnEnable()
    {
        startTask();
    }

    void OnDisable()
    {
        // Stopping the tween before resetting keeps it from moving the object away again.
        iTween.Stop(this.gameObject);
        transform.localPosition = startPosition;
    }

    private void startTask()
    {
        // With the defaults, the object eases 0.1 units down over 0.25 seconds and back,
        // repeating.
        iTween.MoveBy(this.gameObject, iTween.Hash("easeType", m_easeType,"amount", displacement, "time", elapseTime, "looptype", iTween.LoopType.pingPong));
    }
}
