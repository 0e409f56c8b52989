/*
 * Destroys its own GameObject once its particle system, or a child one, is no longer alive, first
 * passing that GameObject to the optional callback; the check runs every frame in Update.
 */
using UnityEngine;


public class DestroyPS : MonoBehaviour
{
    public delegate void OnDestroyDelegate(GameObject particleSystem);

    private ParticleSystem	ps							= null;
    public ParticleSystem	particleSystemChild			= null;

    public OnDestroyDelegate onDestroyCallback			= null;

    // Use this for initialization
    void Start()
    {
        ps = GetComponent<ParticleSystem>();

        // GetComponentInChildren also searches this object itself, so without a separate child
        // system this can resolve to the same component as ps.
        if(particleSystemChild == null)
            particleSystemChild = GetComponentInChildren<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {

        if (ps != null && 
            ps.IsAlive() == false)
        {
            if(onDestroyCallback != null)
                onDestroyCallback(gameObject);

            Destroy(this.gameObject);
			return;
        }
        else if (    (particleSystemChild != null) &&
                     (particleSystemChild.IsAlive() == false))
        {
            if (onDestroyCallback != null)
                onDestroyCallback(gameObject);

            Destroy(this.gameObject);
			return;
		}
	}
    
}
