// Stand-in for the Unity engine (UnityEngine.Transform): the object hierarchy and its position, rotation and scale math; not Unity's code.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPositionValue;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;

		internal virtual Vector3 GetLocalPosition() => localPositionValue;
		internal virtual void SetLocalPosition(Vector3 value) => localPositionValue = value;

		public Vector3 localPosition {
			get { return GetLocalPosition(); }
			set { SetLocalPosition(value); }
		}

		public Quaternion localRotation {
			get { return localRotationValue; }
			set { localRotationValue = Quaternion.Normalize(value); }
		}

		public Vector3 localScale {
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale => parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right {
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up {
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotationValue, localScaleValue);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 p = localPosition + localRotationValue * Vector3.Scale(localScaleValue, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position) {
			Vector3 p = parentTransform == null ? position : parentTransform.InverseTransformPoint(position);
			return DivideScale(Quaternion.Inverse(localRotationValue) * (p - localPosition), localScaleValue);
		}

		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

		static Vector3 DivideScale(Vector3 v, Vector3 s) =>
			new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
			this.position = position;
			this.rotation = rotation;
		}

		public void Translate(Vector3 translation) => Translate(translation, Space.Self);

		public void Translate(Vector3 translation, Space relativeTo) {
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

		public void Rotate(Vector3 eulers, Space relativeTo) {
			Quaternion r = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotationValue * r;
			else rotation = r * rotation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

		public void Rotate(Vector3 axis, float angle, Space relativeTo) {
			if (relativeTo == Space.Self) localRotation = localRotationValue * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		// ---------- hierarchy ----------

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.parentTransform != null) t = t.parentTransform;
				return t;
			}
		}

		public int childCount => children.Count;

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == parentTransform) return;
			for (Transform t = p; t != null; t = t.parentTransform) {
				if (t == this) {
					Debug.LogError("Can't set the parent of '" + name + "': the new parent is the object itself or one of its children.");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = owner.activeInHierarchy;
			parentTransform?.children.Remove(this);
			parentTransform = p;
			if (p != null) {
				p.children.Add(this);
				Engine.SetScene(owner, p.owner.sceneHandle);
			}
			if (worldPositionStays) {
				rotation = worldRotation;
				localScale = p == null ? worldScale : DivideScale(worldScale, p.lossyScale);
				position = worldPosition;
			}
			Engine.HierarchyChanged(owner, wasActive);
		}

		// Under a placeholder object, a child index past the last child is made of blank placeholder children, as Find makes a missing child.
		public Transform GetChild(int index) {
			while (owner.isPlaceholder && !owner.childrenComplete && index >= children.Count && index >= 0)
				Placeholders.CreateChild(this, "Child" + children.Count);
			// An index past the last child or below zero throws the list's
			// ArgumentOutOfRangeException here, where Unity throws a UnityException saying the
			// child is out of bounds.
			return children[index];
		}

		internal Transform FindDirect(string childName) {
			foreach (Transform child in children) {
				if (child.owner.name == childName) return child;
			}
			return null;
		}

		// Finds a child by name or path "a/b" (inactive ones too). Under a placeholder object a missing child is a blank placeholder (unless its JSON lists all its children).
		public Transform Find(string n) {
			if (n == null) return null;
			Transform t = this;
			foreach (string part in n.Split('/')) {
				if (part.Length == 0) continue;
				Transform next = t.FindDirect(part);
				if (next == null) {
					if (!t.owner.isPlaceholder || t.owner.childrenComplete) return null;
					next = Placeholders.CreateChild(t, part);
				}
				t = next;
			}
			return t;
		}

		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void SetSiblingIndex(int index) {
			// A root object stays where it is in this stub, while Unity reorders it among its
			// scene's root objects.
			if (parentTransform == null) return;
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		/// <summary>
		/// A root always gives 0 in this stub, while Unity gives its index among the scene's root
		/// objects.
		/// </summary>
		public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

		// Walks the children by index, as Unity does (moving children while walking skips some).
		public IEnumerator GetEnumerator() {
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}
	}
}
