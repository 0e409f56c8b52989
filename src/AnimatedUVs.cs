/*
 * Scrolls a material's texture offset each frame once StartAnimation has been called, until
 * StopAnimation clears the flag and the rate.
 */
using UnityEngine;

public class AnimatedUVs : MonoBehaviour
{
    private bool m_started;
    private Vector2 m_uvOffset = Vector2.zero;
    public int m_materialIndex;
    public string m_textureName = "_MainTex";
    public Vector2 m_uvAnimationRate = new Vector2(1f, 0f);

    private void LateUpdate()
    {
        if (this.m_started)
        {
            // The offset keeps growing while the renderer is hidden and is applied on the next
            // visible frame; StopAnimation leaves it in place, so a restart continues from there.
            this.m_uvOffset += (this.m_uvAnimationRate * Time.deltaTime);
            if (base.renderer.enabled)
            {
                base.renderer.materials[this.m_materialIndex].SetTextureOffset(this.m_textureName, this.m_uvOffset);
            }
        }
    }

    public void StartAnimation(Vector2 animateRate)
    {
        this.m_uvAnimationRate = animateRate;
        this.m_started = true;
    }

    public void StopAnimation()
    {
        this.m_started = false;
        this.m_uvAnimationRate = Vector2.zero;
    }
}
