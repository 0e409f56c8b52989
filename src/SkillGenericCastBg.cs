/*
 * Drives the looping streak animation behind the skill-cast background. Start builds one HOTween
 * sequence. In it, the first texture slides 450 local units right over 0.65 s and snaps back with
 * a zero-length tween, and then the second texture does the same. EnableStreaks either shows both
 * textures and plays the sequence, or pauses it and hides them.
 */
using UnityEngine;
using Holoville.HOTween;

public class SkillGenericCastBg : MonoBehaviour 
{
	public UISpriteAnimation castBG;
	public UITexture slidingTexture1;
	public UITexture slidingTexture2;
	
	private Sequence streak1;

	
	public SkillGenericCastBg ()
	{
	}

	// Use this for initialization
	void Start () 
	{
		streak1 = new Sequence(new SequenceParms());
		// Both target and reset positions are captured from localPosition when Start runs.
		streak1.Append( HOTween.To(this.slidingTexture1.transform, 0.65f, 
                                               new TweenParms()
                                               .Prop("localPosition", this.slidingTexture1.transform.localPosition + new Vector3(450, 0f, 0f))));
		streak1.Append( HOTween.To(this.slidingTexture1.transform, 0.0f, 
                                               new TweenParms()
                                               .Prop("localPosition", this.slidingTexture1.transform.localPosition)));
		// A loops value of -1 repeats the whole sequence endlessly, including the texture2 tweens
		// appended below.
		streak1.loops = -1;
		
		streak1.Append( HOTween.To(this.slidingTexture2.transform, 0.65f, 
                               new TweenParms()
                               .Prop("localPosition", this.slidingTexture2.transform.localPosition + new Vector3(450, 0f, 0f))));
		
		streak1.Append( HOTween.To(this.slidingTexture2.transform, 0.0f, 
                               new TweenParms()
                               .Prop("localPosition", this.slidingTexture2.transform.localPosition)));
	}
	
	// Update is called once per frame
	void Update () {

	}	
	
	/// <summary>
	/// Start must have run first, since streak1 is only created there.
	/// </summary>
	public void EnableStreaks(bool toEnable)
	{

		if(toEnable == true)
		{
			this.slidingTexture1.gameObject.SetActive(true);
			this.slidingTexture2.gameObject.SetActive(true);
			streak1.Play();
		}
		else
		{
			streak1.Pause();
			this.slidingTexture1.gameObject.SetActive(false);
			this.slidingTexture2.gameObject.SetActive(false);
		}
	}
}
