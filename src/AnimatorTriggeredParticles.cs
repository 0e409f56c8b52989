/*
 * Spawns particle prefabs when the Animator on the same object enters configured states on layer
 * 0. Awake hashes each configured state name once. Each Update compares the current state hash
 * with the previous frame's. On a change it destroys the effects spawned for the last state,
 * except ones already gone or marked DontDestroyOnAnimChangeState, and instantiates every effect
 * matching the new state under its parent. ForceTriggerEffectForAnimationState spawns effects for
 * a given hash right away.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatorTriggeredParticles : MonoBehaviour {
	[System.Serializable]
	public class TriggeredFX
	{
		public string		stateTrigger;
		public GameObject	particlePrefab;
		public Transform	FXParent;
		
		//hash of state, calcualted on Awake
		public int		stateInHash;

	};
	
	public TriggeredFX[]	triggeredFXs;
	
	//animation state to trigger particle fx based on
	private Animator			anim;
	private int					currentState;
	private int					oldState;

	//list of particle fx we can destroy at the end of a state
	private List<GameObject> 	oldStateFX = new List<GameObject>();
	
	void Awake()
	{
		anim = gameObject.GetComponent<Animator>(); 
		if(anim==null)
		{
			// Without an Animator the component removes itself, so Update never runs against a
			// null animator.
			Destroy(this);
			return;
		}

		foreach(TriggeredFX trigFX in triggeredFXs)
		{
			if(trigFX!=null)
			{
				//have to convert string to a hash id
				trigFX.stateInHash = Animator.StringToHash(trigFX.stateTrigger);
			}
		}

	}
	
	// Use this for initialization
	void Start () {
		oldState = 0;
	}

	// Update is called once per frame
	void Update () {

		// The previous frame's hash is saved before the new state is read, so a change is seen on
		// exactly one frame.
		oldState = currentState;

		AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
		currentState = stateInfo.nameHash;

		//change of state?
		if(oldState != currentState)
		{
			//blow away old fx
			//destory any fx from last state
			foreach(GameObject fxObj in oldStateFX)
			{
				//check they havnt self destructed already..
				if((fxObj) && (fxObj.GetComponent<DontDestroyOnAnimChangeState>()==null))
					Destroy(fxObj);
			}
			oldStateFX.Clear();

			foreach(TriggeredFX trigFX in triggeredFXs)
			{
				if(trigFX!=null)
				{
					//is it on this the current state?
					if(trigFX.stateInHash == currentState)
					{
						GameObject go = Instantiate(trigFX.particlePrefab) as GameObject;

						// Local scale and rotation are saved before reparenting, since setting the
						// parent keeps the world transform, and they are restored afterwards so
						// the prefab's own local values hold.
						Vector3 scale = go.transform.localScale;
						Quaternion rot = go.transform.localRotation;

						go.transform.parent = trigFX.FXParent;
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = scale;
						go.transform.localRotation = rot;

						//keep track of fx to blin at end of state
						oldStateFX.Add(go);
					}
				}
			}
		}

	}

	//set us up to check for a state have changed and spawn any fx
	public void SetDirty()
	{
		//force the system to detect a change of state
		currentState = 0;
	}

	//spawn any fx in the given state hash
	public void ForceTriggerEffectForAnimationState(int stateHash)
	{
		// Setting currentState makes the next Update treat this hash as the previous state, so a
		// different real state there still counts as a change.
		currentState = stateHash;
		foreach(TriggeredFX trigFX in triggeredFXs)
		{
			if(trigFX!=null)
			{
				//is it on this the required pool
				if(trigFX.stateInHash == currentState)
				{
					// Unlike in Update, these instances are not added to oldStateFX, so a later
					// state change does not destroy them.
					GameObject go = Instantiate(trigFX.particlePrefab) as GameObject;
					
					Vector3 scale = go.transform.localScale;
					Quaternion rot = go.transform.localRotation;
					
					go.transform.parent = trigFX.FXParent;
					go.transform.localPosition = Vector3.zero;
					go.transform.localScale = scale;
					go.transform.localRotation = rot;					
					
				}
			}
		}
	}
}
