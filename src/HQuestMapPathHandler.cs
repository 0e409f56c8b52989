/// <summary>
/// Places its game object at a fraction along the iTween path named MapPath, and does nothing
/// without that path; y gives the negated local height.
/// </summary>
public class HQuestMapPathHandler : UnityEngine.MonoBehaviour {
	public float y {
		get {
			return -base.gameObject.transform.localPosition.y;
		}
	}

	private void Awake() {
	}

	public void SetPosition(float percent) {
		if(iTweenPath.GetPath("MapPath") == null) {
			return;
		}

		iTween.PutOnPath(base.gameObject, iTweenPath.GetPath("MapPath"), percent);
	}
}
