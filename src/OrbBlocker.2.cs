/// <summary>
/// Orb blocker is used to block input from user until chain of events is complete
/// </summary>
public class OrbBlocker : UnityEngine.MonoBehaviour
{

	public UnityEngine.GameObject asset;


	private static OrbBlocker _instance = null;

	public static OrbBlocker Instance {
		get {
			if (_instance == null) {
				UnityEngine.GameObject blockerObject = UnityEngine.GameObject.Find("white_sprite");
				_instance = blockerObject != null ? blockerObject.GetComponent<OrbBlocker> () : null;

				if(_instance==null){
					D.Log("Instance not found", false);
				}
				
			}
			return _instance;
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Cached before hiding because GameObject.Find skips inactive objects, so Instance could
		// not find it later.
		_instance = this;
		// The blocker starts off until a chain of events enables it.
		this.gameObject.SetActive (false);
	}

	public void EnableBlocker ()
	{
		this.gameObject.SetActive (true);
	}

	public void DisableBlocker ()
	{
		this.gameObject.SetActive (false);
	}

	public void SetBlockerActive (bool isActive)
	{
		this.gameObject.SetActive (isActive);
	}
}
