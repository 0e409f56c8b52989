/*
 * Moves this object horizontally with the target's local X, times scale, offset from its position
 * at Init, keeping that Y and using depth as Z.
 */
using UnityEngine;

public class HQuestBGFollow : MonoBehaviour {
    
  [SerializeField]
  private GameObject target;
  
  public int depth = 0;
  public float scale = 1f;
  
  private Vector3 originalPos;
  private bool bInit = false;
  
  void Awake () {
    
  }
  
  void Update () {
    if(bInit) {
      transform.localPosition = new Vector3(target.transform.localPosition.x * scale + originalPos.x , 
                                            originalPos.y,
                                            depth);
    }
  }
  
  /// <summary>
  /// Nothing moves until this runs, as it captures the base position.
  /// </summary>
  public void Init() {
      originalPos = transform.localPosition;
    bInit = true;
  }
}
