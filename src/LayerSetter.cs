/*
 * Casts the serialized number to a game layer and applies it throughout the hierarchy.
 */
using UnityEngine;

public class LayerSetter : MonoBehaviour {
  [SerializeField]
  private int layer;

  // Set layer recursively
  // Used to set up the masks for the orbit camera
  private void Start() {
    GameUtility.SetLayerRecursively(gameObject, (BH6Constants.GameLayer) layer);
  }
}
