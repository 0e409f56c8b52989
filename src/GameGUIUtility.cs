/*
 * Static coroutines and helpers for NGUI widgets. Each animation coroutine samples Time.time every
 * frame and lerps a value from its start to its target over the given duration, then snaps to the
 * exact target once the time is up. They must be started through StartCoroutine on some
 * MonoBehaviour, and because they use scaled time they freeze while Time.timeScale is zero.
 * DisplayPrefab instantiates a unit's full prefab under a parent and places it for UI display.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class GameGUIUtility : MonoBehaviour {

    public static IEnumerator SliderInterpolation(UISlider slider, float time){
        var startTime=Time.time;
        var timeElapsed = 0f;
        // The slider is reset to 0 before the loop, so any previous value is discarded. A time of
        // zero skips the loop and its division entirely and jumps straight to 1.
        slider.sliderValue = 0f;
        while(timeElapsed < time){
            timeElapsed = Time.time - startTime;
            float t = timeElapsed / time;
            slider.sliderValue = Mathf.Lerp(0f, 1f, t);
            yield return new WaitForEndOfFrame();
        }
        slider.sliderValue = 1f;
    }
	
	public static IEnumerator SliderInterpolation( UISlider slider, float from, float to, float time, GalnovoAction callback = null ){
        var startTime=Time.time;
        var timeElapsed = 0f;
		
        slider.sliderValue = from;
        while(timeElapsed < time){
            timeElapsed = Time.time - startTime;
            // t can exceed 1 on the last frame, but Mathf.Lerp clamps it, so the slider never
            // passes the target. For example, going from 0.2 to 0.8 over 1 second gives 0.5 at 0.5
            // seconds.
            float t = timeElapsed / time;
            slider.sliderValue = Mathf.Lerp(from, to, t);
			yield return new WaitForEndOfFrame();
        }
        slider.sliderValue = to;
        if( callback != null )
            callback();
    }
    
    public static IEnumerator LinearInterpolateTransform(Transform trans, Vector3 to, float time )
    {
        var startTime=Time.time;
        var TimeElapsed = 0f;
        // The start position is captured once, in world space, so the move ends at the world point
        // to whatever the parent does.
        var startpos = trans.position;
        while(TimeElapsed < time){
            TimeElapsed = Time.time - startTime;
            float t = TimeElapsed/time;                
            trans.position = Vector3.Lerp(startpos, to, t);
            yield return new WaitForEndOfFrame();
        }     
       trans.position = to;
    }

   public static IEnumerator FadeOut(float fadeout, UITexture tex )
   {
        var timeElasped = 0f;
        var startTime=Time.time;
        while(timeElasped < fadeout){
            timeElasped = Time.time - startTime;
            float percent = timeElasped / fadeout;
            tex.alpha = Mathf.Lerp(1, 0f, percent);
            yield return new WaitForEndOfFrame();
        }
        tex.alpha = 0f;
   }

   public static IEnumerator FadeOut(float fadeout, UILabel label )
   {
        var timeElasped = 0f;
        var startTime=Time.time;
        while(timeElasped < fadeout){
            timeElasped = Time.time - startTime;
            float percent = timeElasped / fadeout;
            label.alpha = Mathf.Lerp(1, 0f, percent);
            yield return new WaitForEndOfFrame();
        }
        label.alpha = 0f;
   }

   public static IEnumerator FadeOut(float fadeout, ChangeAlpha alp )
    {
        var timeElasped = 0f;
        var startTime=Time.time;
        while(timeElasped < fadeout){
            timeElasped = Time.time - startTime;
            float percent = timeElasped / fadeout;
			// The null check runs every frame, so with a null component the timer simply runs out
			// without setting anything.
			if( alp != null )
            	alp.m_alpha = Mathf.Lerp(1, 0f, percent);
            yield return new WaitForEndOfFrame();
        }
		if( alp != null )
        	alp.m_alpha = 0f;
   }

   public static IEnumerator FadeIn(float fadein, UILabel label )
   {
        var timeElasped = 0f;
        var startTime=Time.time;
        while(timeElasped < fadein){
            timeElasped = Time.time - startTime;
            float percent = timeElasped / fadein;
            label.alpha = Mathf.Lerp(0f, 1f, percent);
            yield return new WaitForEndOfFrame();
        }
        label.alpha = 1f;
   }

   public static IEnumerator FadeIn(float fadein, ChangeAlpha alp )
    {
        var timeElasped = 0f;
        var startTime=Time.time;
        while(timeElasped < fadein){
            timeElasped = Time.time - startTime;
            float percent = timeElasped / fadein;
			if( alp != null )
            	alp.m_alpha = Mathf.Lerp(0f, 1f, percent);
            yield return new WaitForEndOfFrame();
        }
		if( alp != null )
        	alp.m_alpha = 1f;
   }

    public static IEnumerator TypeWriterDisplay(float timeInterval, string src, UILabel label){
        var startTime=Time.time;
        if(string.IsNullOrEmpty(src) || label == null){
            yield break;
        }
        // The label is set to store before the next character is appended, so it lags one
        // character behind, and the full text is only assigned after the loop. For "Hi!" the label
        // shows "H", then "H" again while store becomes "Hi", then "Hi", and finally "Hi!".
        string store = src[0].ToString();
        label.text = store;
        var index = 1;
        // store is always a prefix of src, and a prefix compares lower until the two strings are
        // equal, so the loop ends once every character has been appended.
        while(store.CompareTo(src) < 0)
        {
            var timeElapsed = Time.time - startTime;
            if(timeElapsed > timeInterval)
            {
                label.text = store;
                store += src[index].ToString();
                // Resetting startTime makes timeInterval the gap between characters, not a total
                // duration, and at most one character is added per frame.
                startTime = Time.time;
                index++;
            }
            yield return new WaitForEndOfFrame();
        }

        label.text = src;
    }


    public static GameObject DisplayPrefab(Transform parent,Unit unit, BH6Constants.GameLayer layer, bool anchor = true, bool bShowFX = true){
        if(parent == null){
            return null;
        }

        var prefab = unit.GetFullUnitPrefab();

        if( prefab == null ){
            D.Error("Animation cannot be found");
            return null;
        }
        
        var prefabObj = (GameObject) GameObject.Instantiate(prefab);
        prefabObj.SetActive(true);
        
        // Setting parent keeps the world transform, so the prefab asset's own local scale and
        // position are copied back afterwards to place the instance relative to its new parent.
        prefabObj.transform.parent = parent;
        prefabObj.transform.localScale = prefab.transform.localScale;
        prefabObj.transform.localPosition = prefab.transform.localPosition;

        if (anchor)
        {
            PrefabAnchorPoint pfa = prefabObj.GetComponent<PrefabAnchorPoint>();
            if (pfa != null)
            {
                // A PrefabAnchorPoint on the instance overrides that placement with its own 2D
                // scale and offset, forcing a z scale of 1 and a z position of 0.
                prefabObj.transform.localScale = new Vector3(pfa.scaleX, pfa.scaleY, 1.0f);
                prefabObj.transform.localPosition = new Vector3 (pfa.x, pfa.y, 0.0f);
            }
        }

        if( bShowFX )
        {
            // GetComponentInParent checks the instance itself first, then walks up through the new
            // parent, and the first camera found gets the UnitDetail layer added to its culling
            // mask. The & 31 keeps the shift within the 0–31 layer range, so an unknown layer
            // name, which gives -1, ends up as layer 31.
            Camera materialCamera = prefabObj.GetComponentInParent<Camera>();
            if (materialCamera != null)
            {
                materialCamera.cullingMask |= 1 << (LayerMask.NameToLayer("UnitDetail") & 31);
            }
        }

        return prefabObj;
    }
	
	public static GameObject DisplayPrefab(Transform parent,uint unit_id, BH6Constants.GameLayer layer, bool anchor = true){
        if(parent == null){
            return null;
        }

		// Builds a temporary Unit from the id only to look up its prefab.
		Unit unit = new Unit( unit_id );
        var prefab = unit.GetFullUnitPrefab();

        if(prefab == null){
            D.Error("Animation cannot be found");
            return null;
        }
        
        var prefabObj = (GameObject) GameObject.Instantiate(prefab);
        prefabObj.SetActive(true);
        
        prefabObj.transform.parent = parent;
        prefabObj.transform.localScale = prefab.transform.localScale;
        prefabObj.transform.localPosition = prefab.transform.localPosition;
        
        if( anchor ){
            PrefabAnchorPoint pfa = prefabObj.GetComponent<PrefabAnchorPoint>();
            if (pfa != null)
            {
                prefabObj.transform.localScale = new Vector3(pfa.scaleX, pfa.scaleY, 1.0f);
                prefabObj.transform.localPosition = new Vector3 (pfa.x, pfa.y, 0.0f);
            }
        }
        
        // Unlike the Unit overload, this one moves the whole instance hierarchy onto the given
        // layer and leaves cameras untouched.
        GameUtility.SetLayerRecursively(prefabObj,layer);        
        return prefabObj;
    }
}
