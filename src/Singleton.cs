/*
 * Lazily builds one object of a plain class T through reflection on the first read of instance,
 * under a lock that belongs to each T. Only a non-public parameterless constructor is looked up,
 * so callers cannot use new to make extra copies.
 */
using System;
using System.Reflection;

/// <summary>
/// D'oh!
/// Turn your class into a singleton!
/// </summary>
/// <typeparam name="T">The type of the class.</typeparam>
public class Singleton<T> where T : class
{
    private static T _instance = null;
    private static object _lock = new object();

    /// <summary>
    /// Call Singleton.instance for you singleton.
    /// </summary>
    public static T instance
    {
        get
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    var singleton = typeof(T);
                    var args = new Type[] { };

                    /*
                    public constructor, parameterless. -> BindingFlags.Public | BindingFlags.Instance : 16 + 4
                    Non-public constructor, parameterless. -> BindingFlags.NonPublic | BindingFlags.Instance : 32 + 4
                    */
                    ConstructorInfo cons = singleton.GetConstructor(
                        BindingFlags.NonPublic | BindingFlags.Instance,
                        null,
                        args,
                        null);

                    // A class that has only a public parameterless constructor ends up here. A
                    // warning is logged, instance stays null, and the lookup is retried on every
                    // later read.
                    if (cons == null)
                    {
                        D.Warn(string.Format("[Singleton] Unabled to initialize singleton. " +
                               "The class ({0}) doesn't have non-public parameterless constructor.",
                               singleton.ToString()));
                    }
                    else
                    {
                        // Invoke with null passes no arguments, matching the empty parameter list
                        // searched for above.
                        _instance = cons.Invoke(null) as T;
                    }
                }

                return _instance;
            }
        }
    }
}
