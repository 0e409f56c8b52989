/*
 * Records enemy explosion objects and reports them finished once Unity has destroyed every one,
 * since destroyed references compare equal to null; adding the same object twice is ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class RuntimeParticlesManager : MonoBehaviour
{
    private List<GameObject> enemyParticleExplosion = new List<GameObject>();

    public RuntimeParticlesManager()
    {

    }

    void Start()
    {

    }

    void Update()
    {
    }

    /// <summary>
    /// An empty list counts as done; destroyed entries stay in the list until they are removed.
    /// </summary>
    public bool IsEnemyExplosionsDone()
    {
        bool ret = true;
        foreach (GameObject ps in enemyParticleExplosion)
        {
            if (ps != null)
            {
                ret = false;
                break;
            }
        }
        return ret;
    }

    public void AddToEnemyExplosions(GameObject ps)
    {
        if (enemyParticleExplosion.Contains(ps))
            return;
        enemyParticleExplosion.Add(ps);
    }

    public void RemoveFromEnemyExplosions(GameObject ps)
    {
        if (!enemyParticleExplosion.Contains(ps))
            return;

        enemyParticleExplosion.Remove(ps);
    }
}
