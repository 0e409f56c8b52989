/*
 * Spawns a particle prefab under a chosen parent when the layer-0 animator state changes into a
 * state listed in triggeredFXs. Awake hashes each entry's stateTrigger once. Update compares the
 * current state hash with the previous frame's, and only on a change does it instantiate the
 * prefab of each matching entry. SetDirty and ForceTriggerEffectForAnimationState write
 * currentState directly, which changes what the next Update counts as a change.
 */
using UnityEngine;

/// <summary>
/// <para>
/// Spawns particle effects when the animator enters given states
/// </para>
/// </summary>
public class AnimatorTriggeredParticles : MonoBehaviour
{
    [System.Serializable]
    public class TriggeredFX
    {
        public string       stateTrigger;
        public GameObject   particlePrefab;
        public Transform    FXParent;
        public int          stateInHash;
    }

    public TriggeredFX[]    triggeredFXs;

    private Animator        anim;
    private int             currentState;
    private int             oldState;

    void Awake()
    {
        anim = gameObject.GetComponent<Animator>();
        // Without an Animator only this component is removed, so Update never runs with a null
        // anim.
        if (anim == null)
        {
            Destroy(this);
            return;
        }

        foreach (TriggeredFX fx in triggeredFXs)
        {
            if (fx != null)
            {
                fx.stateInHash = Animator.StringToHash(fx.stateTrigger);
            }
        }
    }

    void Start()
    {
        oldState = 0;
    }

    void Update()
    {
        oldState = currentState;
        AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
        // currentState starts at 0, so the first Update counts the entry state as a change and
        // fires its effects.
        currentState = stateInfo.nameHash;

        if (oldState == currentState)
        {
            return;
        }

        foreach (TriggeredFX fx in triggeredFXs)
        {
            if (fx == null || fx.stateInHash != currentState)
            {
                continue;
            }

            GameObject particle = Instantiate(fx.particlePrefab) as GameObject;
            Vector3 keptScale = particle.transform.localScale;
            Quaternion keptRotation = particle.transform.localRotation;

            // Reparenting keeps the world transform, so the prefab's own local scale and rotation,
            // saved beforehand, are restored relative to FXParent while the position snaps to its
            // origin.
            particle.transform.parent = fx.FXParent;
            particle.transform.localPosition = Vector3.zero;
            particle.transform.localScale = keptScale;
            particle.transform.localRotation = keptRotation;
        }
    }

    public void SetDirty()
    {
        // With currentState 0, the next Update sees a change to whatever state is playing and
        // fires that state's effects again.
        currentState = 0;
    }

    public void ForceTriggerEffectForAnimationState(int stateHash)
    {
        // Effects fire at once; if the animator is in stateHash on the next Update, that frame
        // sees no change and does not fire them again.
        currentState = stateHash;

        foreach (TriggeredFX fx in triggeredFXs)
        {
            if (fx == null || fx.stateInHash != currentState)
            {
                continue;
            }

            GameObject particle = Instantiate(fx.particlePrefab) as GameObject;
            Vector3 keptScale = particle.transform.localScale;
            Quaternion keptRotation = particle.transform.localRotation;

            particle.transform.parent = fx.FXParent;
            particle.transform.localPosition = Vector3.zero;
            particle.transform.localScale = keptScale;
            particle.transform.localRotation = keptRotation;
        }
    }
}
