	/*
	 * Collects this object's direct children, orders them nearest-first by distance of their local
	 * position from the origin, and hands them out one at a time, removing each as it is taken.
	 */
	using UnityEngine;
	using System.Collections.Generic;
 
	public class GemColumnGetter : MonoBehaviour
	{

		public List<Transform> gemList = new List<Transform> ();
	
		// Use this for initialization
		void Start ()
		{





			foreach (Transform child in transform) {
	
				gemList.Add (child);
	
			}





			if (gemList.Count > 0) {
				// Equal distances return 1, never 0, so tied children keep no guaranteed order.
				gemList.Sort (delegate(Transform x, Transform y) {
					if (Vector3.Distance (Vector3.zero, x.localPosition) < Vector3.Distance (Vector3.zero, y.localPosition)) {
						return -1;
					} else {
						return 1;
					}
				});
				
			}



		}



		public Transform GetHeadGem ()
		{

			Transform returnGem;

			// Takes the nearest remaining child; once the list is empty, every later call returns
			// null.
			if (gemList.Count > 0) {
				returnGem = gemList [0];
				gemList.RemoveAt (0);
				return returnGem;
			}
			return null;
		}


	}
