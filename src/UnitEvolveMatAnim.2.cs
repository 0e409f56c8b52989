/*
 * Drives one material icon of the evolve cutscene. SetMaterialData shows its thumbnail and
 * fade-in. ActivateMove slides the icon to m_target, then plays the bounce clip and raises
 * ON_MOVE_END. Move and EndAnimation only raise ON_READY and ON_ANIMATION_END. All three events
 * are static, so every listener hears them from every icon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class UnitEvolveMatAnim : MonoBehaviour {

    [SerializeField] private UITexture m_portrait;
    [SerializeField] private Animation m_animation;
    [SerializeField] private Transform m_target;
    [SerializeField] private float m_timeInterval;

    private MEvolutionMaterial m_matdata = null;
    
    public static int m_count;
    
    public static GalnovoAction ON_ANIMATION_END;
    public static GalnovoAction ON_MOVE_END;
    public static GalnovoAction ON_READY;

    public void SetMaterialData(MEvolutionMaterial data, uint itemID) {
        if (data != null) {
						string textureToLoad = "Textures/EvolveMatThumbnails/" + itemID.ToString();
						Texture texture = Resources.Load<Texture>(textureToLoad);

						// A missing thumbnail falls back to the unit thumbnail with id 1. Null
						// data shows the empty avatar, and both cases still play the fade-in and
						// sound.
						if(texture == null)
						{
							D.Warn("Missing : " + itemID);
							D.Warn("you have try to load unvalid unit object!!! system force it to load unit object 1");
							itemID = 1;
							textureToLoad = "Textures/UnitThumbNails/" + itemID.ToString();
							texture = Resources.Load<Texture>(textureToLoad);
						}
						
						m_portrait.SetTexture(texture);
        }
        else
        {
            string textureToLoad = "Textures/UnitThumbNails/" + "avatar_empty";
            Texture texture = Resources.Load<Texture>(textureToLoad);
            m_portrait.SetTexture(texture);
        }

        m_animation.TryPlayClip("1_whitealpha_in");
		EvbeDor.Service.Get<SoundService>().Play("SFX_SlotArmor_Mecha_Appear", SoundOpt.None);
    }

    IEnumerator StartMoving() {
        EvbeDor.Service.Get<SoundService>().Play("SFX_UI_TRANSITION_3", SoundOpt.None);
        // Waits for the slide over m_timeInterval seconds to finish before bouncing and announcing
        // the move end.
        yield return this.StartTask(GameGUIUtility.LinearInterpolateTransform(this.transform, m_target.position, m_timeInterval)).UntilDone;
        m_animation.TryPlayClip("2_bounce_in");
        
        if (ON_MOVE_END != null)
            ON_MOVE_END();

		EvbeDor.Service.Get<SoundService>().Play("SFX_CARD_EVOLVE_ANIM", SoundOpt.None);
    }

    public void ActivateMove() {
        this.StartTask(StartMoving());
    }
    
    void Move() {

        if (ON_READY != null) 
            ON_READY();
    }

    void EndAnimation() {
        if (ON_ANIMATION_END != null)
            ON_ANIMATION_END();
    }
}
