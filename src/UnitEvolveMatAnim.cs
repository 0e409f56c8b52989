/*
 * Drives one material icon in the evolution cutscene. SetMaterialData fills the portrait and plays
 * the appear clip, and ActivateMove flies the icon to m_target and plays the bounce clip. Static
 * events report progress: ON_READY from Move, ON_MOVE_END on arrival and ON_ANIMATION_END from
 * EndAnimation. Because the events are static, all icons share them, so listeners get one signal
 * per icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;
public class UnitEvolveMatAnim : MonoBehaviour {

    #region serialize member
    [SerializeField]
    private UITexture   m_portrait;
    [SerializeField]
    private UnityEngine.Animation   m_animation;
    [SerializeField]
    private Transform   m_target;
    [SerializeField]
    private float   m_timeInterval;
    #endregion

    private MEvolutionMaterial m_matdata;
    public static int m_count;

    #region delegates
    public static GalnovoAction    ON_ANIMATION_END;
    public static GalnovoAction    ON_MOVE_END;
    public static GalnovoAction	ON_READY;
    #endregion // delegates

    /// <summary>
    /// Loads the thumbnail for itemID from Resources. If it is missing, the unit thumbnail for id 1
    /// is used instead, and null data shows the empty avatar. The appear clip and sound play in
    /// every case.
    /// </summary>
    public void SetMaterialData(MEvolutionMaterial data, uint itemID) {
        if (data != null) {
            string imageSrc = "Textures/EvolveMatThumbnails/" + itemID.ToString();
            Texture tex = Resources.Load<UnityEngine.Texture>(imageSrc);

            if (tex == null)
            {
                D.Warn("Missing : " + itemID);
                D.Warn("you have try to load unvalid unit object!!! system force it to load unit object 1");
                itemID = 1;

                imageSrc = "Textures/UnitThumbNails/" + itemID.ToString();
                tex = Resources.Load<UnityEngine.Texture>(imageSrc);
            }
            m_portrait.SetTexture(tex);
        }
        else {
            string imageSrc = "Textures/UnitThumbNails/avatar_empty";
            Texture tex = Resources.Load<UnityEngine.Texture>(imageSrc);
            m_portrait.SetTexture(tex);
        }
        m_animation.TryPlayClip("1_whitealpha_in");

        Service.Get<SoundService>().Play("SFX_SlotArmor_Mecha_Appear", SoundOpt.None, "", true);
    }

    /// <summary>
    /// Moves in world space to m_target over m_timeInterval seconds, and waits for arrival before
    /// the bounce clip and ON_MOVE_END.
    /// </summary>
    private IEnumerator StartMoving()
    {
        Service.Get<SoundService>().Play("SFX_UI_TRANSITION_3", SoundOpt.None, "", true);

        yield return this.StartTask(GameGUIUtility.LinearInterpolateTransform(transform, m_target.position, m_timeInterval)).UntilDone;

        m_animation.TryPlayClip("2_bounce_in");

        if (ON_MOVE_END != null) {
            ON_MOVE_END.InvokeEvent();
        }

        Service.Get<SoundService>().Play("SFX_CARD_EVOLVE_ANIM", SoundOpt.None, "", true);
    }

    public void ActivateMove()
    {
        this.StartTask(StartMoving());
    }

    private void Move()
    {
        if (ON_READY != null) {
            ON_READY.InvokeEvent();
        }
    }

    private void EndAnimation()
    {
        if (ON_ANIMATION_END != null) {
            ON_ANIMATION_END.InvokeEvent();
        }
    }
}
