/*
 * Static coroutines that animate sliders, labels, textures, alpha components and transforms, plus
 * helpers that place a unit's prefab under a parent. Each animation records Time.time, lerps its
 * value by elapsed time over duration every frame, yields WaitForEndOfFrame, then writes the exact
 * end value after the loop so the last frame lands on target. They do nothing until a
 * MonoBehaviour runs them with StartCoroutine.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

public class GameGUIUtility : MonoBehaviour 
{
	/// <summary>
	/// Mathf.Lerp clamps t to 0..1, so overshooting on the last frame is harmless; with a time of
	/// zero or less the loop is skipped and the slider jumps straight to 1.
	/// </summary>
	public static IEnumerator SliderInterpolation(UISlider slider, float time)
	{
		float startTime = Time.time;
		float timeElapsed = 0f;
		slider.sliderValue = 0f;
		while(timeElapsed < time)
		{
			timeElapsed = Time.time - startTime;
			float t = timeElapsed/time;
			slider.sliderValue = Mathf.Lerp(0.0f,1.0f, t);
			yield return new WaitForEndOfFrame();
		}
		slider.sliderValue = 1.0f;
	}

	/// <summary>
	/// Starts at from and ends at to, then invokes the callback.
	/// </summary>
	public static IEnumerator SliderInterpolation(UISlider slider, float from, float to, float time, GalnovoAction callback = null)
	{
		// The callback runs only after the slider has been set exactly to the to value.
		float startTime = Time.time;
		float timeElapsed = 0f;
		slider.sliderValue = from;
		while(timeElapsed < time)
		{
			timeElapsed = Time.time - startTime;
			float t = timeElapsed/time;
			slider.sliderValue = Mathf.Lerp(from, to, t);
			yield return new WaitForEndOfFrame();
		}
		slider.sliderValue = to;
		if(callback != null)
			callback();
	}

	public static IEnumerator LinearInterpolateTransform(Transform trans, Vector3 to, float time)
	{
		float startTime = Time.time;
		float TimeElapsed = 0f;
		// The start position is captured once, in world space, so moves made to trans by other
		// code during the tween are overwritten.
		Vector3 startpos = trans.position;
		while(TimeElapsed < time)
		{
			TimeElapsed = Time.time - startTime ;
			float t = TimeElapsed/time;
			trans.position = Vector3.Lerp(startpos, to, t);
			yield return new WaitForEndOfFrame();
		}
		trans.position = to;
	}
	public static IEnumerator FadeOut(float fadeout, UITexture tex)
	{
		float timeElasped = 0f;
		float startTime = Time.time;
		
		while(timeElasped < fadeout)
		{
			timeElasped = Time.time - startTime;
			float percent = timeElasped/fadeout;
			tex.alpha = Mathf.Lerp(1.0f, 0.0f, percent);
			yield return new WaitForEndOfFrame();
		}
		tex.alpha = 0.0f;
	}
	
	public static IEnumerator FadeOut(float fadeout, UILabel label)
	{
		float timeElasped = 0f;
		float startTime = Time.time;
		
		while(timeElasped < fadeout)
		{
			timeElasped = Time.time - startTime;
			float percent = timeElasped/fadeout;
			label.alpha = Mathf.Lerp(1.0f, 0.0f, percent);
			yield return new WaitForEndOfFrame();
		}
		label.alpha = 0.0f;
	}
	/// <summary>
	/// A null alp only skips the writes; the coroutine still waits out the full fade.
	/// </summary>
	public static IEnumerator FadeOut(float fadeout, ChangeAlpha alp)
	{
		float timeElasped = 0f;
		float startTime = Time.time;
		
		while(timeElasped < fadeout)
		{
			timeElasped = Time.time - startTime;
			float percent = timeElasped/fadeout;
			if(alp != null)
				alp.m_alpha = Mathf.Lerp(1.0f, 0.0f, percent);
			yield return new WaitForEndOfFrame();
		}
		if(alp != null)
			alp.m_alpha = 0.0f;
	}

	public static IEnumerator FadeIn(float fadein, UILabel label)
	{
		float timeElasped = 0f;
		float startTime = Time.time;
		
		while(timeElasped < fadein)
		{
			timeElasped = Time.time - startTime;
			float percent = timeElasped/fadein;
			label.alpha = Mathf.Lerp(0.0f, 1.0f, percent);
			yield return new WaitForEndOfFrame();
		}
		label.alpha = 1.0f;
	}
	public static IEnumerator FadeIn(float fadein, ChangeAlpha alp)
	{
		float timeElasped = 0f;
		float startTime = Time.time;
		
		while(timeElasped < fadein)
		{
			timeElasped = Time.time - startTime;
			float percent = timeElasped/fadein;
			if(alp != null)
				alp.m_alpha = Mathf.Lerp(0.0f, 1.0f, percent);
			
			yield return new WaitForEndOfFrame();
		}
		if(alp != null)
			alp.m_alpha = 1.0f;
		
		
	}
	/// <summary>
	/// Example with "abc": "a" shows at once; after each interval the label gets the current store
	/// and the next character is appended, so the label lags one character behind; when store
	/// reaches "abc" the loop ends and the full text is set.
	/// </summary>
	public static IEnumerator TypeWriterDisplay(float timeInterval, string src, UILabel label)
	{
		float startTime = Time.time;
		// Checked before src[0] is read; an empty string is shown as is.
		if(src == null || label == null)
			yield break;
		if(src.Length == 0)
		{
			label.text = src;
			yield break;
		}
		
		string store = src[0].ToString();
		label.text = store;
		int index = 1;
		// A proper prefix compares below the full string, so the loop stops once store equals src.
		while(store.CompareTo(src) < 0)
		{
			float timeElapsed = Time.time - startTime;
			if(timeElapsed > timeInterval)
			{
				label.text = store;
				store += src[index].ToString();
				startTime = Time.time;
				index ++;
			}
			yield return new WaitForEndOfFrame();
		}
		label.text = src;
	}
	
	/// <summary>
	/// Returns null without logging when parent is null, and logs an error when the unit has no
	/// prefab. The instance keeps the prefab's local scale and position unless anchoring finds a
	/// PrefabAnchorPoint, whose values then replace them.
	/// </summary>
	public static GameObject DisplayPrefab(Transform parent,Unit unit, BH6Constants.GameLayer layer, bool anchor = true, bool bShowFX = true)
	{
		if(parent == null)
			return null;
		
		GameObject anim = (GameObject) unit.GetFullUnitPrefab();
		
		if(anim == null)
		{
			D.Error("Animation cannot be found", false);
			return null;
		}
		
		GameObject animIns = (GameObject) GameObject.Instantiate(anim);
		animIns.SetActive(true);
		animIns.transform.parent = parent;
		animIns.transform.localScale = anim.transform.localScale;
		animIns.transform.localPosition = anim.transform.localPosition;
		
		if(anchor)
		{
			PrefabAnchorPoint p = animIns.GetComponent<PrefabAnchorPoint>();
			if(p != null)
			{
				animIns.transform.localScale = new Vector3(p.scaleX,p.scaleY,1.0f);
				animIns.transform.localPosition = new Vector3(p.x,p.y,0.0f);
			}
		}

		if (bShowFX)
		{
			// ユニットカードで登場する特効を正常に表示させるために、カメラの描画対象として「UnitDetail」レイヤを追加する。
			Camera c = animIns.GetComponentInParent<Camera>();

			if (c != null)
			{
				// Adds the UnitDetail layer to the nearest parent camera's culling mask; the & 31
				// keeps the shift within 0..31, and an unknown layer name (-1) becomes bit 31.
				c.cullingMask |= 1 << (LayerMask.NameToLayer("UnitDetail") & 31);
			}
		}

		return animIns;
	}

	/// <summary>
	/// Builds a fresh Unit from the id, places it the same way, and sets the given layer on the
	/// whole hierarchy instead of changing a camera mask.
	/// </summary>
	public static GameObject DisplayPrefab(Transform parent, uint unit_id, BH6Constants.GameLayer layer, bool anchor = true)
	{
		if(parent == null)
			return null;

		Unit unit = new Unit(unit_id);
		GameObject anim = (GameObject) unit.GetFullUnitPrefab();
		
		if(anim == null)
		{
			D.Error("Animation cannot be found", false);
			return null;
		}
		
		GameObject animIns = (GameObject) GameObject.Instantiate(anim);
		animIns.SetActive(true);
		animIns.transform.parent = parent;
		animIns.transform.localScale = anim.transform.localScale;
		animIns.transform.localPosition = anim.transform.localPosition;
		
		if(anchor)
		{
			PrefabAnchorPoint p = animIns.GetComponent<PrefabAnchorPoint>();
			if(p != null)
			{
				animIns.transform.localScale = new Vector3(p.scaleX,p.scaleY,1.0f);
				animIns.transform.localPosition = new Vector3(p.x,p.y,0.0f);
			}
		}

		GameUtility.SetLayerRecursively(animIns, layer);

		return animIns;
	}
}
