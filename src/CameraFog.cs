/*
 * Overrides Unity's global fog and ambient light for only the camera this script sits on. Just
 * before that camera renders, it stores the current RenderSettings values in the saved fields and
 * applies its own. Right after rendering, it writes the stored values back, so other cameras
 * render with the scene's usual settings.
 */
using UnityEngine;

public class CameraFog : MonoBehaviour {
    public bool fog;
    public Color fogColor;
    public float fogDensity;
    public Color fogAmbientLight;
    public float fogStartDistance;
    public float fogEndDistance;

    private bool savedFog;
    private Color savedFogColor;
    private float savedFogDensity;
    private Color savedAmbientLight;
    private float savedFogStartDistance;
    private float savedFogEndDistance;

    /// <summary>
    /// Unity calls this only on scripts attached to a Camera; the save must come before the
    /// overwrite, or the scene's values would be lost.
    /// </summary>
    void OnPreRender() {
        savedFog = RenderSettings.fog;
        savedFogColor = RenderSettings.fogColor;
        savedFogDensity = RenderSettings.fogDensity;
        savedAmbientLight = RenderSettings.ambientLight;
        savedFogStartDistance = RenderSettings.fogStartDistance;
        savedFogEndDistance = RenderSettings.fogEndDistance;
        RenderSettings.fog = fog;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.ambientLight = fogAmbientLight;
        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.fogEndDistance = fogEndDistance;
    }

    void OnPostRender() {
        RenderSettings.fog = savedFog;
        RenderSettings.fogColor = savedFogColor;
        RenderSettings.fogDensity = savedFogDensity;
        RenderSettings.ambientLight = savedAmbientLight;
        RenderSettings.fogStartDistance = savedFogStartDistance;
        RenderSettings.fogEndDistance = savedFogEndDistance;
    }
}
