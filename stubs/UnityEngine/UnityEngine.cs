// Stand-in for the Unity engine API (UnityEngine.dll) that the engine scripts call, no more: Unity is served by no registry.
// The player runs on Windows; the start (example/) plays Unity's part of creating objects and running frames.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class GameObject
	{
		static List<GameObject> all = new List<GameObject>();

		public string name;
		public List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
		}

		public static GameObject Find(string name)
		{
			return all.FindLast(o => o.name == name);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		// Calls the named method on each component that has it, as Unity does; what the method throws goes to the caller.
		public void SendMessage(string methodName, object value = null)
		{
			foreach (Component component in components)
			{
				MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				// A method that no component has is skipped silently here, while Unity's
				// SendMessage by default logs an error.
				if (method != null) method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length > 0 ? new[] { value } : null, null);
			}
		}
	}

	public class Component
	{
		public GameObject gameObject;

		public Component GetComponent(string type)
		{
			return gameObject.components.Find(c => c.GetType().Name == type);
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T).Name);
		}
	}

	public class MonoBehaviour : Component
	{
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
	}

	public enum RuntimePlatform
	{
		WindowsPlayer
	}

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		public static string dataPath = System.Environment.CurrentDirectory + "\\Game_Data";
	}

	public static class Time
	{
		/// <summary>
		/// A settable field, set by the start each frame; Unity's Time.time is read-only.
		/// </summary>
		public static float time;
	}
}
