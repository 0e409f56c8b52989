/*
 * On Start, sets every listed camera to render this object's layer and no other.
 */
using UnityEngine;

public class UnitEvolveSetCamera : MonoBehaviour {

    public static GalnovoAction ON_END;

    [SerializeField] private Camera[] m_camera;

    void Start() {
        foreach (Camera cam in m_camera) {
            cam.cullingMask = 1 << this.gameObject.layer;
        }
    }

    void End() {
    }
}
