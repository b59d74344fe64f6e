// Stand-in for the engine's API: the few types and members the example's rules and the tests update against.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Declares just enough engine types and members for scripts to bind against, with empty bodies
	/// and fixed results; the members marked obsolete-as-error are the old APIs the tests rewrite.
	/// </summary>
	public class Object
	{
	}

	public class Component : Object
	{
		public GameObject gameObject { get { return null; } }

		public Transform transform { get { return null; } }

		[Obsolete("Property rigidbody has been deprecated. Use GetComponent<Rigidbody>() instead. (UnityUpgradable)", true)]
		public Rigidbody rigidbody { get { return null; } }

		public Component GetComponent(Type type)
		{
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return default(T);
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public sealed class GameObject : Object
	{
		[Obsolete("GameObject.AddComponent with string argument has been deprecated. Use GameObject.AddComponent<T>() instead. (UnityUpgradable)", true)]
		public Component AddComponent(string className)
		{
			return null;
		}

		public Component AddComponent(Type componentType)
		{
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return default(T);
		}

		[Obsolete("GameObject.SampleAnimation has been deprecated. Use AnimationClip.SampleAnimation instead. (UnityUpgradable)", true)]
		public void SampleAnimation(AnimationClip clip, float time)
		{
		}

		[Obsolete("GameObject.Legacy has been removed. (UnityUpgradable)", true)]
		public void Legacy(int count)
		{
		}

		[Obsolete("GameObject.GetActive() has been deprecated. Use GameObject.activeSelf instead. (UnityUpgradable)", true)]
		public bool GetActive()
		{
			return false;
		}

		public bool activeSelf { get { return false; } }
	}

	public class Rigidbody : Component
	{
		public float mass { get; set; }
	}

	public class Transform : Component
	{
		[Obsolete("Transform.RotateOld has been renamed to Rotate. (UnityUpgradable)", true)]
		public void RotateOld(float angle)
		{
		}

		public void Rotate(float angle)
		{
		}

		public void Move(float x, float y)
		{
		}

		public void Move(float x)
		{
		}

		[Obsolete("Transform.childCountOld has been deprecated. Use Transform.GetChildCount() instead. (UnityUpgradable)", true)]
		public int childCountOld { get { return 0; } }

		public int GetChildCount()
		{
			return 0;
		}

		[Obsolete("Transform.ResetOld has been deprecated. Use the extension method TransformExtensions.Reset instead. (UnityUpgradable)", true)]
		public void ResetOld()
		{
		}
	}

	public class AnimationClip : Object
	{
		public void SampleAnimation(GameObject go, float time)
		{
		}
	}

	[Obsolete("OldWidget has been renamed to Widget. (UnityUpgradable)", true)]
	public class OldWidget : Component
	{
	}

	public class Widget : Component
	{
	}

	public class Tracker : Component
	{
	}

	public sealed class Application
	{
		[Obsolete("Application.LoadLevel has been deprecated. Use SceneManager.LoadScene instead. (UnityUpgradable)", true)]
		public static void LoadLevel(string name)
		{
		}
	}

	public static class Mathf
	{
		public static float Abs(float value)
		{
			// Always returns 0 in this stub, unlike Unity, where Mathf.Abs returns the absolute
			// value.
			return 0;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;
	}
}

namespace UnityEngine.SceneManagement
{
	public class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
		}
	}
}

namespace UnityEngine.Extensions
{
	public static class TransformExtensions
	{
		public static void Reset(this Transform transform)
		{
		}
	}
}

namespace UnityEngine.Internal
{
	public static class APIUpdaterRuntimeHelpers
	{
		public static Component AddComponent(GameObject go, string sourceInfo, string name)
		{
			return null;
		}
	}
}
