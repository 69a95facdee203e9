// Stand-in for Unity's engine: UnityEngine.Object (engine not rebuilt). Destroyed objects compare equal to null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 0;

		int instanceId;
		string objectName = "";
		internal bool destroyed;

		public Object()
		{
			instanceId = ++nextInstanceId;
		}

		public virtual string name {
			// Unlike Unity, which throws when the name of a destroyed object is read, this stub
			// still returns the stored name.
			get { return objectName; }
			set { objectName = value ?? ""; }
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) {
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			if (other == null) {
				return IsNull(this);
			}
			Object o = other as Object;
			return !ReferenceEquals(o, null) && this == o;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// A shallow copy with a fresh instance id, for Instantiate of assets (sprites, materials...).
		internal Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = ++nextInstanceId;
			copy.destroyed = false;
			return copy;
		}

		// ---- destruction ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) {
				return;
			}
			Engine.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) {
				return;
			}
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) {
				go = ((Component)target).gameObject;
			}
			if (go == null) {
				return;
			}
			go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		// ---- instantiation ----

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Engine.Instantiate(original, null, false, default(Vector3), default(Quaternion), false);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Engine.Instantiate(original, null, true, position, rotation, false);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Engine.Instantiate(original, parent, false, default(Vector3), default(Quaternion), false);
		}

		public static Object Instantiate(Object original)
		{
			return Engine.Instantiate(original, null, false, default(Vector3), default(Quaternion), false);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Instantiate(original, null, true, position, rotation, false);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Engine.Instantiate(original, parent, false, default(Vector3), default(Quaternion), false);
		}
	}
}
