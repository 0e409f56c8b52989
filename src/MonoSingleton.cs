/*
 * Gives each MonoBehaviour subclass T one shared component. The component is found lazily in the
 * scene, or created on a new GameObject, the first time instance is read. The static fields belong
 * to each closed generic type, so every T has its own cached instance, lock and quitting flag.
 * Awake keeps the object across scene loads unless a subclass overrides isPersistent to return
 * false. After OnApplicationQuit sets the quitting flag, instance returns null instead of building
 * a fresh object during teardown.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Inherit from this base class to create a mono singleton.
/// </summary>
/// <typeparam name="T">The type of MonoBehaviour.</typeparam>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Unity's overloaded null check makes this read as null again once the component is destroyed,
    /// which sends the next read of instance back into the lookup.
    /// </summary>
    private static T _instance;
    private static object _lock = new object();
    private static bool _applicationIsQuitting = false;

    /// <summary>
    /// Whether this mono behaviour is persistent.
    /// </summary>
    /// <returns><c>true</c> if is persistent; otherwise, <c>false</c>.</returns>
    protected virtual bool isPersistent
    {
        // Subclasses override this to return false when the singleton should be unloaded together
        // with its scene.
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Get the instance of this mono behaviour.
    /// </summary>
    public static T instance
    {
        get
        {
            // Nothing here resets this flag, so once the application starts quitting every later
            // read logs a warning and yields null.
            if (_applicationIsQuitting)
            {
                Debug.LogWarning("[MonoSingleton] Instance '" + typeof(T) +
                    "' already destroyed on application quit." +
                    " Won't create again - returning null.");
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    // A component already placed in the scene wins over creating a new one.
                    _instance = (T)FindObjectOfType(typeof(T));

                    // When more than one exists, the first one found is still cached and returned,
                    // and the extras are left in place.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[MonoSingleton] Something went really wrong " +
                            " - there should never be more than 1 singleton!" +
                            " Reopenning the scene might fix it.");
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();

                        if (singleton == null)
                        {
                            Debug.LogError("[MonoSingleton] Unable to create a new singleton game-object.");
                        }
                        else
                        {
                            // AddComponent runs T's Awake at once, so the persistence choice is
                            // applied before instance returns.
                            _instance = singleton.AddComponent<T>();
                            singleton.name = "(singleton) " + typeof(T).ToString();

                            Debug.Log("[Singleton] An instance of " + typeof(T) +
                                " is needed in the scene, so '" + singleton +
                                "' was created with DontDestroyOnLoad.");
                        }
                    }
                    else
                    {
                        Debug.Log("[MonoSingleton] Using instance already created: " +
                            _instance.gameObject.name);
                    }
                }

                return _instance;
            }
        }
    }

    /// <summary>
    /// Unity's internal callback. Use this for initialization.
    /// </summary>
    protected virtual void Awake()
    {
        if (isPersistent)
        {
            DontDestroyOnLoad(this);
        }
    }

    /// <summary>
    /// Unity's internal callback. Use it to cancel the singleton.
    /// </summary>
    public void OnApplicationQuit()
    {
        _applicationIsQuitting = true;
    }
}
