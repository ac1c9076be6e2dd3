using UnityEngine;

/// <summary>
/// All unity singletons should extend this class to make them synched, to fix the bug where unity deals with static members
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    /// <summary>
    /// Set by Awake of the first instance or found lazily. Later instances never replace it.
    /// </summary>
    private static T m_Instance = null;
    /// <summary>
    /// Initializes a new instance of the <see cref="Singleton<T>"/> class.
    /// </summary>
    protected Singleton() { }

    /// <summary>
    /// Gets or creates an instance of the singleton instance
    /// </summary>
    public static T instance
    {
        get
        {
            // The lazy lookup lets access before Awake still work, and Init runs on whichever path
            // assigns the instance first.
            if (m_Instance == null)
            {
                m_Instance = (FindObjectOfType(typeof(T))) as T;
                if (m_Instance != null)
                {
                    m_Instance.Init();
                }
            }

            return m_Instance;
        }
    }

    /// <summary>
    /// Check to see if the singleton instance exists.
    /// </summary>
    public static bool Exists()
    {
        return (m_Instance != null);
    }

	private void Awake() {
		if (m_Instance == null) {
			m_Instance = this as T;
			m_Instance.Init();
		}
	}

	public virtual void Init()
	{

	}

	/// <summary>
	/// Discard singleton instance classes when the app closes.
	/// </summary>
	private void OnApplicationQuit()
    {
        // Clearing on quit keeps a destroyed object from being returned as the instance after play
        // mode ends in the editor.
        m_Instance = null;
    }
}
