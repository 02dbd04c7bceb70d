// Stand-in for the Unity engine's object model (UnityEngine.Object, Component, Behaviour, MonoBehaviour,
// GameObject, Transform): only what the game's scripts call, with the activation, message and coroutine
// semantics they rely on. Not the engine: there is no renderer, physics or scene file here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject root in GameObject.roots.ToArray())
				root.Collect(found);
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		internal Component CloneFor(GameObject owner)
		{
			// MemberwiseClone copies fields shallowly, so references to objects inside the cloned
			// hierarchy still point at the originals. Unity's Instantiate differs: it remaps such
			// references to the copies.
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			if (copy is MonoBehaviour)
				((MonoBehaviour)copy).awoken = false;
			return copy;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;

		public void StartCoroutine(IEnumerator routine)
		{
			PlayerLoop.Start(this, routine);
		}

		// Calls a message method (public or private) by name, as Unity does.
		internal void Message(string method)
		{
			MethodInfo info = PlayerLoop.Method(GetType(), method);
			if (info != null)
				info.Invoke(this, null);
		}
	}

	public class Transform : Component
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion localRotation;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				else
					GameObject.roots.Remove(gameObject);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
				else
					GameObject.roots.Add(gameObject);
			}
		}
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				current = current.children.Find(t => t.gameObject.name == part);
				if (current == null)
					return null;
			}
			return current;
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> roots = new List<GameObject>();
		private List<Component> components = new List<Component>();
		private bool active = true;
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			roots.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		// Finds an active object by its path from a root object, e.g. "UI Root/Camera".
		public static GameObject Find(string path)
		{
			string[] parts = path.Split(new char[] { '/' }, 2);
			GameObject root = roots.Find(g => g.name == parts[0] && g.active);
			if (root == null || parts.Length == 1)
				return root;
			Transform found = root.transform.Find(parts[1]);
			return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
				if (component is T)
					return (T)(object)component;
			return default(T);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			if (activeInHierarchy)
				Enable(component as MonoBehaviour);
			return component;
		}

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			bool wasActive = activeInHierarchy;
			active = value;
			if (value && activeInHierarchy)
				Activate();
			else if (wasActive)
				PlayerLoop.StopInactive();
		}

		/// <summary>
		/// An object where no behaviour has the method gets no error here. Unity differs: its
		/// SendMessage by default logs an error when nothing receives the message.
		/// </summary>
		public void SendMessage(string method)
		{
			foreach (Component component in components.ToArray())
				if (component is MonoBehaviour)
					((MonoBehaviour)component).Message(method);
		}

		// Awake once, then OnEnable, for this object's behaviours and then its active children.
		internal void Activate()
		{
			foreach (Component component in components.ToArray())
			{
				Enable(component as MonoBehaviour);
				if (!active)
					return;
			}
			foreach (Transform child in transform.children.ToArray())
				if (child.gameObject.active)
					child.gameObject.Activate();
		}

		private void Enable(MonoBehaviour behaviour)
		{
			if (behaviour == null)
				return;
			if (!behaviour.awoken)
			{
				behaviour.awoken = true;
				behaviour.Message("Awake");
			}
			if (active && behaviour.enabled)
				behaviour.Message("OnEnable");
		}

		// A copy of this object, its components and children, placed under parent.
		internal GameObject Clone(Transform parent)
		{
			GameObject copy = new GameObject(name);
			copy.active = active;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			foreach (Component component in components)
				copy.components.Add(component.CloneFor(copy));
			foreach (Transform child in transform.children)
				child.gameObject.Clone(copy.transform);
			copy.transform.parent = parent;
			return copy;
		}

		internal void Collect<T>(List<T> found) where T : Object
		{
			if (!active)
				return;
			foreach (Component component in components)
				if (component is T)
					found.Add((T)(object)component);
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Collect(found);
		}
	}
}
