// Stand-in for Unity's built-in components: cameras, renderers, particles, animations and sounds keep their settings
// and their playing state over time; nothing is drawn or heard.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		static Camera s_Main;

		public static Camera main
		{
			get
			{
				if (s_Main == null || !s_Main.isActiveAndEnabled || s_Main.tag != "MainCamera")
				{
					s_Main = null;
					foreach (Camera c in FindObjectsOfType<Camera>())
					{
						if (c.tag == "MainCamera")
						{
							s_Main = c;
							break;
						}
					}
				}
				return s_Main;
			}
		}

		public float depth { get; set; }
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float aspect { get; set; } = (float)Screen.width / Screen.height;
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }
		public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;

		public void ResetProjectionMatrix() { projectionMatrix = Matrix4x4.identity; }
		public void Render() { }
	}

	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];

		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool useLightProbes { get; set; }
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }
		public Material sharedMaterial { get { return m_Materials.Length > 0 ? m_Materials[0] : null; } set { m_Materials = new[] { value }; } }
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public void BakeMesh(Mesh mesh) { if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; } }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	// A MonoBehaviour here so that the engine loop wakes it like a script.
	public class ParticleSystem : MonoBehaviour
	{
		float m_PlayedAt = float.NegativeInfinity, m_StoppedAt = float.NegativeInfinity;
		bool m_Playing, m_Awake;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		public bool playOnAwake { get; set; } = true;

		void OnEnable()
		{
			if (!m_Awake && playOnAwake)
			{
				Play();
			}
			m_Awake = true;
		}

		public bool isPlaying { get { return m_Playing && (loop || Time.time < m_PlayedAt + duration); } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			m_Playing = true;
			m_PlayedAt = Time.time;
			if (withChildren) foreach (ParticleSystem p in Children()) p.Play(false);
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			if (m_Playing)
			{
				m_StoppedAt = loop ? Time.time : Mathf.Min(Time.time, m_PlayedAt + duration);
			}
			m_Playing = false;
			if (withChildren) foreach (ParticleSystem p in Children()) p.Stop(false);
		}

		public void Simulate(float t, bool withChildren = true, bool restart = true)
		{
			if (restart) m_PlayedAt = Time.time - t;
		}

		// Particles live on after the emission ends, for their lifetime.
		public bool IsAlive(bool withChildren)
		{
			float emissionEnd = m_Playing ? (loop ? float.PositiveInfinity : m_PlayedAt + duration) : m_StoppedAt;
			if (Time.time < emissionEnd + startLifetime)
			{
				return true;
			}
			if (withChildren) foreach (ParticleSystem p in Children()) if (p.IsAlive(false)) return true;
			return false;
		}

		IEnumerable<ParticleSystem> Children()
		{
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) yield return p;
		}
	}

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float length { get { return clip.length; } }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
	}

	// Plays clips by name over time: the state's time advances while it plays and it stops at its end unless it loops.
	// A MonoBehaviour here so that the engine loop updates it like a script.
	public class Animation : MonoBehaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		readonly Queue<string> m_Queue = new Queue<string>();

		public AnimationClip clip { get; set; }
		public bool isPlaying { get { foreach (AnimationState s in m_States.Values) if (s.enabled) return true; return false; } }

		public AnimationState this[string name] { get { return State(name); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			m_States[newName] = new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode };
		}

		AnimationState State(string name)
		{
			if (!m_States.TryGetValue(name, out AnimationState s))
			{
				s = new AnimationState { name = name, clip = new AnimationClip { name = name } };
				m_States[name] = s;
			}
			return s;
		}

		public bool IsPlaying(string name) { return m_States.TryGetValue(name, out AnimationState s) && s.enabled; }

		public bool Play() { return clip == null || Play(clip.name); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode)
		{
			foreach (AnimationState s in m_States.Values) s.enabled = false;
			AnimationState state = State(animation);
			state.enabled = true;
			state.time = 0f;
			m_Queue.Clear();
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			if (queue == QueueMode.PlayNow || !isPlaying) Play(animation);
			else m_Queue.Enqueue(animation);
			return State(animation);
		}

		public void Stop() { foreach (AnimationState s in m_States.Values) { s.enabled = false; s.time = 0f; } m_Queue.Clear(); }
		public void Rewind() { foreach (AnimationState s in m_States.Values) s.time = 0f; }
		public void Sample() { }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States.Values).GetEnumerator(); }

		void Update()
		{
			foreach (AnimationState s in new List<AnimationState>(m_States.Values))
			{
				if (!s.enabled) continue;
				s.time += Time.deltaTime * s.speed;
				if (s.time >= s.length && s.wrapMode != WrapMode.Loop && s.wrapMode != WrapMode.PingPong && s.wrapMode != WrapMode.ClampForever)
				{
					s.enabled = false;
					if (m_Queue.Count > 0) Play(m_Queue.Dequeue());
				}
			}
		}
	}

	public class AudioSource : Behaviour
	{
		float m_StartedAt = float.NegativeInfinity;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool isPlaying { get { return clip != null && (loop ? !float.IsNegativeInfinity(m_StartedAt) : Time.time < m_StartedAt + clip.length); } }

		public void Play() { m_StartedAt = Time.time; }
		public void Stop() { m_StartedAt = float.NegativeInfinity; }
		public void Pause() { }
		public void UnPause() { }
	}
}
