// A plain stand-in for part of the Unity engine (not Unity's code): colliders, rays against them,
// rigid bodies and cameras' rays through the screen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		/// <summary>The world box around the collider.</summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		internal virtual bool Cast(Ray ray, float radius, out float distance) { distance = 0; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		IEnumerable<Vector3> Corners()
		{
			for (int i = 0; i < 8; i++) {
				yield return transform.TransformPoint(center + Vector3.Scale(size, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
			}
		}

		public override Bounds bounds => Physics.Enclose(Corners());

		/// <summary>A ray: slab test in the box's own space. A sphere: the first distance along the ray at which the sphere touches the box.</summary>
		internal override bool Cast(Ray ray, float radius, out float distance)
		{
			distance = 0;
			if (radius > 0) return SphereCast(ray, radius, out distance);
			Vector3 o = transform.InverseTransformPoint(ray.origin);
			Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			float tMin = 0, tMax = float.PositiveInfinity;
			for (int a = 0; a < 3; a++) {
				float lo = center[a] - size[a] / 2, hi = center[a] + size[a] / 2;
				if (Math.Abs(d[a]) < 1e-9f) {
					if (o[a] < lo || o[a] > hi) return false;
					continue;
				}
				float t1 = (lo - o[a]) / d[a], t2 = (hi - o[a]) / d[a];
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
				if (tMin > tMax) return false;
			}
			distance = tMin;
			return true;
		}

		/// <summary>World distance from a point to the box (measured in the box's scaled axes).</summary>
		float DistanceTo(Vector3 p)
		{
			Vector3 local = transform.InverseTransformPoint(p) - center, scale = transform.lossyScale, gap = Vector3.zero;
			for (int a = 0; a < 3; a++) {
				float half = size[a] / 2;
				float outside = Math.Max(0, Math.Abs(local[a]) - half);
				gap[a] = outside * Math.Abs(scale[a]);
			}
			return gap.magnitude;
		}

		bool SphereCast(Ray ray, float radius, out float distance)
		{
			// The distance from a point moving along the ray to a box is convex in the distance
			// travelled: find its least value, then the first point within the radius before it.
			float lo = 0, hi = (bounds.center - ray.origin).magnitude + bounds.extents.magnitude + radius;
			for (int i = 0; i < 100; i++) {
				float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
				if (DistanceTo(ray.GetPoint(m1)) <= DistanceTo(ray.GetPoint(m2))) hi = m2; else lo = m1;
			}
			float nearest = (lo + hi) / 2;
			distance = 0;
			if (DistanceTo(ray.GetPoint(nearest)) > radius) return false;
			if (DistanceTo(ray.origin) <= radius) return true;
			lo = 0;
			hi = nearest;
			for (int i = 0; i < 60; i++) {
				float mid = (lo + hi) / 2;
				if (DistanceTo(ray.GetPoint(mid)) <= radius) hi = mid; else lo = mid;
			}
			distance = hi;
			return true;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
		public Vector3 point { get; internal set; }
		public Transform transform => collider.transform;
	}

	public static class Physics
	{
		internal static Bounds Enclose(IEnumerable<Vector3> points)
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
			foreach (Vector3 p in points) {
				for (int a = 0; a < 3; a++) {
					min[a] = Math.Min(min[a], p[a]);
					max[a] = Math.Max(max[a], p[a]);
				}
			}
			return new Bounds((min + max) / 2, max - min);
		}

		static RaycastHit[] Cast(Ray ray, float radius, float maxDistance)
		{
			var hits = new List<RaycastHit>();
			foreach (GameObject go in Host.objects.ToArray().Where(o => o.activeInHierarchy)) {
				foreach (Collider c in go.GetComponents<Collider>()) {
					if (c.enabled && c.Cast(ray, radius, out float d) && d <= maxDistance) {
						hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
					}
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity)
		{
			RaycastHit[] hits = Cast(ray, 0, maxDistance);
			hit = hits.FirstOrDefault();
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity) => Cast(ray, 0, maxDistance);

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity) => Cast(ray, radius, maxDistance);
	}

	public enum ForceMode { Acceleration }

	public class Rigidbody : Component
	{
		public float maxAngularVelocity = 7;
		public Vector3 angularVelocity;

		/// <summary>Adds rotation × torque × deltaTime, held under maxAngularVelocity.</summary>
		public void AddRelativeTorque(Vector3 torque, ForceMode mode)
		{
			angularVelocity += transform.rotation * torque * Time.deltaTime;
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
		}
	}

	public enum DepthTextureMode { None = 0, Depth = 1 }

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5;
		public float fieldOfView = 60;
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode;

		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main => Host.objects.ToArray()
			.Where(o => o.activeInHierarchy && o.tag == "MainCamera")
			.SelectMany(o => o.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);

		/// <summary>Orthographic: parallel rays along forward. Perspective: through the point.</summary>
		public Ray ScreenPointToRay(Vector3 p)
		{
			float half = pixelHeight / 2f;
			float sx = (p.x - pixelWidth / 2f) / half, sy = (p.y - half) / half;
			if (orthographic) {
				return new Ray(transform.position + transform.right * (sx * orthographicSize) + transform.up * (sy * orthographicSize), transform.forward);
			}
			float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Ray(transform.position, transform.forward + transform.right * (sx * tan) + transform.up * (sy * tan));
		}
	}
}
