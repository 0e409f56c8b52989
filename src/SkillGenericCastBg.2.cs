/*
 * Animates two streak textures across a cast background in one endlessly looping HOTween sequence,
 * which EnableStreaks shows and plays or pauses and hides.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;


public class SkillGenericCastBg : MonoBehaviour {
	
	public UISpriteAnimation castBG;
	
	public UITexture slidingTexture1;
	public UITexture slidingTexture2;
	
	Sequence streak1;
	
	// Use this for initialization
	void Start () {
		
		streak1 = new Sequence(new SequenceParms());
		// Start positions are captured here, so each slide moves 450 units right of where the
		// texture sat at Start.
		streak1.Append(HOTween.To(slidingTexture1.transform, 0.65f, new TweenParms()
			.Prop("localPosition",
			slidingTexture1.transform.localPosition + new Vector3(450, 0, 0))));
		// A zero-duration tween snaps the texture back so the loop restarts from the same spot;
		// texture2 slides only after texture1 returns, 0.65 s each.
		streak1.Append(HOTween.To(slidingTexture1.transform, 0, new TweenParms()
			.Prop("localPosition",
			slidingTexture1.transform.localPosition)));
		
		streak1.loops = -1;
		
		streak1.Append(HOTween.To(slidingTexture2.transform, 0.65f, new TweenParms()
			.Prop("localPosition",
			slidingTexture2.transform.localPosition + new Vector3(450, 0, 0))));
		streak1.Append(HOTween.To(slidingTexture2.transform, 0, new TweenParms()
			.Prop("localPosition",
			slidingTexture2.transform.localPosition)));
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void EnableStreaks(bool toEnable)
	{
		if(toEnable)
		{
			slidingTexture1.gameObject.SetActive(true);
			slidingTexture2.gameObject.SetActive(true);
			streak1.Play();
		}
		else
		{
			// Pausing keeps the sequence's progress, so the next enable resumes mid-slide.
			streak1.Pause();
			slidingTexture1.gameObject.SetActive(false);
			slidingTexture2.gameObject.SetActive(false);
		}
	}
}
