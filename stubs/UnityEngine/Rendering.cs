// A plain stand-in for part of the Unity engine (not Unity's code): lights, renderers, meshes,
// materials, textures, animators and particles. Nothing is drawn; the state the scripts set is
// kept so that it can be read back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float range = 10;
		public float intensity = 1;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material ownMaterial;

		/// <summary>The world box of the unit cube through the transform.</summary>
		public Bounds bounds
		{
			// Always a unit cube through the transform in this stub, whatever mesh or particles
			// the object has; Unity's bounds come from what the renderer actually draws.
			get
			{
				var corners = new List<Vector3>();
				for (int i = 0; i < 8; i++) {
					corners.Add(transform.TransformPoint(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
				}
				return Physics.Enclose(corners);
			}
		}

		/// <summary>This renderer's own material.</summary>
		public Material material
		{
			// A blank material with no shader on first read here, whereas Unity returns a copy of
			// the renderer's shared material.
			get => ownMaterial ??= new Material((Shader)null);
			set => ownMaterial = value;
		}

		internal MaterialPropertyBlock propertyBlock;
		public void SetPropertyBlock(MaterialPropertyBlock block) { propertyBlock = block; }
		public void GetPropertyBlock(MaterialPropertyBlock block) { if (propertyBlock != null) block.CopyFrom(propertyBlock); }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		readonly Dictionary<int, float> weights = new Dictionary<int, float>();
		public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float w) ? w : 0;
		public void SetBlendShapeWeight(int index, float value) { weights[index] = value; }
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	/// <summary>Its arrays are handed out and taken as copies, so the mesh keeps its own.</summary>
	public class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0], normalArray = new Vector3[0];
		Color[] colorArray = new Color[0];
		public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])normalArray.Clone(); set => normalArray = (Vector3[])value.Clone(); }
		public Color[] colors { get => (Color[])colorArray.Clone(); set => colorArray = (Color[])value.Clone(); }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		/// <summary>A shader the host registered, else null.</summary>
		public static Shader Find(string name) => Host.shaders.TryGetValue(name, out Shader s) ? s : null;

		public static int PropertyToID(string name)
		{
			if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
			return id;
		}
	}

	/// <summary>Properties by name or id, read back.</summary>
	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
		public void SetFloat(int id, float v) { values[id] = v; }
		public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
		public float GetFloat(int id) => values.TryGetValue(id, out object v) ? (float)v : 0;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public void SetColor(string name, Color c) { values[Shader.PropertyToID(name)] = c; }
		public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out object v) ? (Color)v : default;
		public void SetTexture(string name, Texture t) { values[Shader.PropertyToID(name)] = t; }
		public Texture GetTexture(string name) => values.TryGetValue(Shader.PropertyToID(name), out object v) ? (Texture)v : null;
		internal void CopyFrom(MaterialPropertyBlock other)
		{
			values.Clear();
			foreach (var p in other.values) values[p.Key] = p.Value;
		}
	}

	public class Material : Object
	{
		readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetFloat(int id, float v) => properties.SetFloat(id, v);
		public void SetFloat(string name, float v) => properties.SetFloat(name, v);
		public float GetFloat(int id) => properties.GetFloat(id);
		public float GetFloat(string name) => properties.GetFloat(name);
		public void SetColor(string name, Color c) => properties.SetColor(name, c);
		public Color GetColor(string name) => properties.GetColor(name);
		public void SetTexture(string name, Texture t) => properties.SetTexture(name, t);
		public Texture GetTexture(string name) => properties.GetTexture(name);
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture { }

	public class RenderTexture : Texture
	{
		public int depth;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
	}

	public static class Graphics
	{
		/// <summary>Copies source into destination (null: the screen), through a material if given.</summary>
		public static void Blit(Texture source, RenderTexture destination, Material mat = null)
		{
			// Only records the arguments in Host.lastBlit; no pixels are copied, unlike Unity,
			// which draws source into destination.
			Host.lastBlit = (source, destination, mat);
		}
	}

	public class Sprite : Object { }
	public class Font : Object { }

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	/// <summary>Parameters and the last played state, read back.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public string playedState;
		public void SetFloat(string name, float v) { parameters[name] = v; }
		public float GetFloat(string name) => parameters.TryGetValue(name, out object v) ? (float)v : 0;
		public void SetBool(string name, bool v) { parameters[name] = v; }
		public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
		/// <summary>A trigger reads back as a set bool.</summary>
		public void SetTrigger(string name) { parameters[name] = true; }
		public void Play(string stateName) { playedState = stateName; }
	}

	public enum ParticleSystemSimulationSpace { Local, World }
	public enum ParticleSystemRenderMode { Billboard, Mesh }
	public enum ParticleSystemRenderSpace { View, World }
	public enum ParticleSystemCustomData { Custom1, Custom2 }
	public enum ParticleSystemStopAction { None, Disable }

	public class ParticleSystem : Component
	{
		readonly List<Particle> particles = new List<Particle>();
		readonly List<Vector4> custom1 = new List<Vector4>();
		ParticleSystemSimulationSpace space;
		ParticleSystemStopAction stopAction;
		float duration = 5, playedAt;
		public bool isEmitting = true;

		public struct EmitParams
		{
			public float startSize, startLifetime;
		}

		public struct Particle
		{
			public Vector3 position;
			public float startSize, startLifetime;
		}

		public struct MainModule
		{
			internal ParticleSystem system;
			public ParticleSystemSimulationSpace simulationSpace
			{
				get => system.space;
				set => system.space = value;
			}
			public ParticleSystemStopAction stopAction
			{
				get => system.stopAction;
				set => system.stopAction = value;
			}
			public float duration
			{
				get => system.duration;
				set => system.duration = value;
			}
		}

		public MainModule main => new MainModule { system = this };
		public int particleCount => particles.Count;

		public void Stop() { isEmitting = false; }

		/// <summary>Plays whenever its object is enabled.</summary>
		internal override void Wake()
		{
			base.Wake();
			isEmitting = true;
			playedAt = Time.time;
		}

		/// <summary>Each frame: with the stop action Disable, switches its object off once duration has passed.</summary>
		internal void StepStopAction()
		{
			if (stopAction == ParticleSystemStopAction.Disable && Time.time - playedAt >= duration) gameObject.SetActive(false);
		}

		/// <summary>Adds count particles at the system's position, with empty custom data.</summary>
		public void Emit(EmitParams emitParams, int count)
		{
			for (int i = 0; i < count; i++) {
				// Particles here never move, age or die, while Unity removes each once its
				// lifetime runs out.
				particles.Add(new Particle { position = transform.position, startSize = emitParams.startSize, startLifetime = emitParams.startLifetime });
				custom1.Add(new Vector4());
			}
		}

		public int GetParticles(Particle[] into)
		{
			int n = Math.Min(into.Length, particles.Count);
			particles.CopyTo(0, into, 0, n);
			return n;
		}

		public int GetCustomParticleData(List<Vector4> into, ParticleSystemCustomData stream)
		{
			// The stream argument is ignored, so Custom1 and Custom2 share one list here; Unity
			// keeps a separate list per stream.
			into.Clear();
			into.AddRange(custom1);
			return into.Count;
		}

		public void SetCustomParticleData(List<Vector4> from, ParticleSystemCustomData stream)
		{
			for (int i = 0; i < custom1.Count && i < from.Count; i++) custom1[i] = from[i];
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
		public ParticleSystemRenderMode renderMode;
		public ParticleSystemRenderSpace alignment;
		public bool receiveShadows;
		public Mesh mesh;
	}
}

namespace UnityEngine.PostProcessing
{
	public static class GraphicsUtils
	{
		/// <summary>Destroys the object at once.</summary>
		public static void Destroy(Object obj)
		{
			// Only flags the object as destroyed, so it compares equal to null; no OnDestroy is
			// sent and a GameObject stays in Host.objects, whereas the post-processing library's
			// version destroys it through Unity.
			if (obj) obj.destroyed = true;
		}
	}
}
