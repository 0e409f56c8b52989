using UnityEngine;

public class CameraFog : MonoBehaviour {
    public bool fog;
    public Color fogColor;
    public float fogDensity;
    public Color fogAmbientLight;
    public float fogStartDistance;
    public float fogEndDistance;

    /// <summary>
    /// RenderSettings are scene-wide. Reapplying them just before this camera renders gives it its
    /// own fog and ambient light.
    /// </summary>
    void OnPreRender() {
        RenderSettings.fog = fog;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.ambientLight = fogAmbientLight;
        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.fogEndDistance = fogEndDistance;
    }
}
