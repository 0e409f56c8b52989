/*
 * On each GUI pass, draws a zero-size, empty text field named after this object's hash code.
 */
using UnityEngine;

public class ConsoleNamedKeyBugFix : MonoBehaviour {

	void OnGUI(){
		string name = gameObject.GetHashCode ().ToString();
		GUI.SetNextControlName (name);
		var r = new Rect(0,0,0,0);      
		GUI.TextField(r, "", 0);
	}


}
