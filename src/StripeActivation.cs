/*
 * Sends up to four arrow objects from this object's position to given targets, then destroys this
 * object. Init turns on each arrow whose target is non-null and starts a linear HOTween position
 * tween whose duration grows with distance. Update polls those tweeners each frame and destroys
 * the object once every started one is complete. If no tween has been started by the first Update,
 * every tweener is null and the object is destroyed at once.
 */
using UnityEngine;
using Holoville.HOTween;

public class StripeActivation : MonoBehaviour {

  //----------------------------------

  private const float kSpeed = 0.05f;

  //----------------------------------

  public GameObject _arrowUp;
  public GameObject _arrowDown;
  public GameObject _arrowLeft;
  public GameObject _arrowRight;

  /// <summary>
  /// Stays null unless Init starts the matching tween. Update treats a null tweener as finished.
  /// </summary>
  private Tweener tweenerLeft;
  private Tweener tweenerRight;
  private Tweener tweenerUp;
  private Tweener tweenerDown;

  // Use this for initialization
  void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
    bool commitDeath = true;
    // Any tween still running returns early, so destruction waits for the slowest arrow.
    if (tweenerLeft != null) {
      if (!tweenerLeft.isComplete) {
        return;
      }
    }
    if (tweenerRight != null) {
      if (!tweenerRight.isComplete) {
        return;
      }
    }
    if (tweenerUp != null) {
      if (!tweenerUp.isComplete) {
        return;
      }
    }
    if (tweenerDown != null) {
      if (!tweenerDown.isComplete) {
        return;
      }
    }
    Destroy(gameObject);
	}

  public void Init(GameObject targetLeft, GameObject targetRight, GameObject targetUp, GameObject targetDown) {
    if (targetLeft != null) {
      _arrowLeft.SetActive(true);
      Vector3 arrowPos = gameObject.transform.position;
      // The end point sits 0.25 toward negative z from the target's position.
      Vector3 targetPos = targetLeft.transform.position - new Vector3(0.0f, 0.0f, 0.25f);
      // Distance is measured from this object's position, not from the arrow's own current
      // position.
      float distToTarget = (targetPos - arrowPos).magnitude;
      // Constant speed: a distance of 10 gives 0.5 seconds, which is 20 units per second.
      float moveTime = kSpeed * distToTarget;
      TweenParms parms = new TweenParms().Prop("position", targetPos).Ease(EaseType.Linear);
      tweenerLeft = HOTween.To(_arrowLeft.transform, moveTime, parms);
    }
    if (targetRight != null) {
      _arrowRight.SetActive(true);
      Vector3 arrowPos = gameObject.transform.position;
      Vector3 targetPos = targetRight.transform.position - new Vector3(0.0f, 0.0f, 0.25f);
      float distToTarget = (targetPos - arrowPos).magnitude;
      float moveTime = kSpeed * distToTarget;
      TweenParms parms = new TweenParms().Prop("position", targetPos).Ease(EaseType.Linear);
      tweenerRight = HOTween.To(_arrowRight.transform, moveTime, parms);
    }
    if (targetUp != null) {
      _arrowUp.SetActive(true);
      Vector3 arrowPos = gameObject.transform.position;
      Vector3 targetPos = targetUp.transform.position - new Vector3(0.0f, 0.0f, 0.25f);
      float distToTarget = (targetPos - arrowPos).magnitude;
      float moveTime = kSpeed * distToTarget;
      TweenParms parms = new TweenParms().Prop("position", targetPos).Ease(EaseType.Linear);
      tweenerUp = HOTween.To(_arrowUp.transform, moveTime, parms);
    }
    if (targetDown != null) {
      _arrowDown.SetActive(true);
      Vector3 arrowPos = gameObject.transform.position;
      Vector3 targetPos = targetDown.transform.position - new Vector3(0.0f, 0.0f, 0.25f);
      float distToTarget = (targetPos - arrowPos).magnitude;
      float moveTime = kSpeed * distToTarget;
      TweenParms parms = new TweenParms().Prop("position", targetPos).Ease(EaseType.Linear);
      tweenerDown = HOTween.To(_arrowDown.transform, moveTime, parms);
    }
  }
}
