// Stand-in for Unity's physics: no solver, only a plain overlap test of collider bounds each frame, enough to send
// OnTriggerEnter/OnTriggerExit (and OnCollisionEnter for two solid colliders) where a Rigidbody takes part, as Unity requires.
using System.Collections.Generic;

namespace UnityEngine
{
	// A collider's settings are serialised fields, so that Instantiate copies them
	public class Collider : Component
	{
		internal static readonly List<Collider> s_All = new List<Collider>();

		public Collider() { s_All.Add(this); }

		[SerializeField] bool m_IsTrigger;

		public bool enabled { get; set; } = true;
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		// The bounds in local space; the world bounds enclose them after the transform.
		internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Matrix4x4 m = transform.localToWorldMatrix;
				var world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
					world.Encapsulate(m.MultiplyPoint3x4(corner));
				}
				return world;
			}
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }
		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * radius * 2f); } }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
		public bool smoothSphereCollisions { get; set; }
		internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
	}

	public class BoxCollider2D : Behaviour
	{
		public Vector2 size { get; set; } = Vector2.one;
	}

	public class Rigidbody2D : Component
	{
		public bool isKinematic { get; set; }
		public float mass { get; set; } = 1f;
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }

		public void AddForce(Vector2 force) { velocity += force / mass * Time.fixedDeltaTime; }
	}

	public class Collision
	{
	}

	public static class Physics
	{
		static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

		static bool Live(Collider c) { return !c.m_Destroyed && c.enabled && c.gameObject.activeInHierarchy; }

		internal static void Simulate()
		{
			Collider.s_All.RemoveAll(c => c.m_Destroyed);
			var now = new HashSet<(Collider, Collider)>();
			var live = Collider.s_All.FindAll(Live);
			foreach (Collider a in live)
			{
				Rigidbody body = a.attachedRigidbody;
				if (body == null)
				{
					continue;
				}
				Bounds ab = a.bounds;
				foreach (Collider b in live)
				{
					if (b == a || b.attachedRigidbody == body)
					{
						continue;
					}
					if (!ab.Intersects(b.bounds))
					{
						continue;
					}
					var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					if (now.Add(pair) && !s_Touching.Contains(pair))
					{
						Touch(pair.Item1, pair.Item2, true);
					}
				}
			}
			foreach ((Collider, Collider) pair in s_Touching)
			{
				if (!now.Contains(pair) && !pair.Item1.m_Destroyed && !pair.Item2.m_Destroyed)
				{
					Touch(pair.Item1, pair.Item2, false);
				}
			}
			s_Touching = now;
		}

		static void Touch(Collider a, Collider b, bool enter)
		{
			if (a.isTrigger || b.isTrigger)
			{
				string message = enter ? "OnTriggerEnter" : "OnTriggerExit";
				a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
				b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
			}
			else if (enter)
			{
				a.gameObject.SendMessage("OnCollisionEnter", new Collision(), SendMessageOptions.DontRequireReceiver);
				b.gameObject.SendMessage("OnCollisionEnter", new Collision(), SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
