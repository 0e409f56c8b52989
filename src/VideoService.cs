/*
 * Service component whose constructor and Unity callbacks are all empty.
 */
using EvbeDor;

public class VideoService : CSingleton
{
    public VideoService()
    {
    }

    void Start() {
    }

    void OnEnable() {
    }
    void OnDisable() {
	}
}
