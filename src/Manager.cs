using UnityEngine;

/// <summary>
/// Base class for all managers
/// </summary>
public abstract class Manager : MonoBehaviour
{
    /// <summary>
    /// Code to execute when the manager is initialized
    /// </summary>
    protected abstract void Init();

    /// <summary>
    /// Is the program closing down?
    /// </summary>
    public static bool ShuttingDown { get; private set; }

    ///<summary>
    ///Code to execute when the manager is destroyed
    ///</summary>
    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Gets the instance of the manager. If none exists, attempt to find one in the scene.
    /// Failing that, create a new one.
    /// </summary>
    /// <typeparam name="T">The type of manager to find</typeparam>
    /// <param name="instance">The currently cached instance</param>
    /// <returns>The cached instance</returns>
    protected static T GetInstance<T>(ref T instance) where T : Manager
    {
        //If the instance does not exist, try to find it in the scene.
        //If it doesn't exist there, then create a new one
        if (instance == null)
        {
            GameObject mgr = GameObject.Find(typeof(T).ToString());

            if (mgr == null)
            {
                // First try to find a manager parent first
                GameObject mgrParentObj = GameObject.Find("Managers");
                
                // Otherwise create it
                if (mgrParentObj == null) {
                    mgrParentObj = new GameObject("Managers");
                }

                mgr = new GameObject(typeof(T).ToString());

                // Parent to manager parent object
                mgr.transform.parent = mgrParentObj.transform;
            }

            instance = mgr.GetComponent<T>();

            if (instance == null)
                instance = mgr.AddComponent<T>();

            instance.Init();
        }
        return instance;
    }
}
