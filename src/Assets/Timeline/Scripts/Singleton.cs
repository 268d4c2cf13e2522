using UnityEngine;

/// <summary>
/// Lazy singleton for scene controllers: the first access finds the component in the
/// scene, or creates a GameObject carrying it. In the frame its instance is destroyed
/// (scene unloaded, application quitting) Instance answers null rather than creating a
/// new one while the other objects are torn down; later frames may create it again.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;
	private static int _destroyedFrame = -1;

	protected Singleton()
	{
	}

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<T>();

				if (_instance == null && Time.frameCount != _destroyedFrame)
				{
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}

			return _instance;
		}
	}

	public virtual void OnDestroy()
	{
		if ((object)_instance == this)
		{
			_instance = null;
			_destroyedFrame = Time.frameCount;
		}
	}
}
