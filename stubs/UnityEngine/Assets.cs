// Stand-in for Unity's assets: plain data holders for meshes, materials, textures, sounds and text. Nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		public Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			m_Pixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }

		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color; }

		// Nothing is rendered, so what is read from the screen is blank.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					SetPixel(destX + x, destY + y, Color.black);
				}
			}
		}

		/// <summary>
		/// Unity uploads the changed pixels to the graphics card here; this stub does nothing,
		/// since its pixels are only ever read back by EncodeToPNG.
		/// </summary>
		public void Apply() { }

		// A PNG of the pixels, 8-bit RGBA, its top row (the texture's last) first.
		public byte[] EncodeToPNG()
		{
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true))
			{
				var row = new byte[1 + 4 * width];
				for (int y = height - 1; y >= 0; y--)
				{
					for (int x = 0; x < width; x++)
					{
						Color32 c = m_Pixels[y * width + x];
						row[1 + 4 * x] = c.r;
						row[2 + 4 * x] = c.g;
						row[3 + 4 * x] = c.b;
						row[4 + 4 * x] = c.a;
					}
					z.Write(row);
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var header = new byte[13];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 6;
			PngChunk(png, "IHDR", header);
			PngChunk(png, "IDAT", packed.ToArray());
			PngChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void PngChunk(MemoryStream png, string type, byte[] data)
		{
			var chunk = new byte[data.Length + 12];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			data.CopyTo(chunk, 8);
			uint crc = 0xffffffff;
			for (int i = 4; i < chunk.Length - 4; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(chunk.Length - 4), ~crc);
			png.Write(chunk);
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }

		public static RenderTexture active { get; set; }
		/// <summary>
		/// Unity may hand back a pooled texture, but this stub always makes a new one, and
		/// ReleaseTemporary keeps nothing.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
		public void DiscardContents() { }
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		public Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; }

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;

		/// <summary>
		/// Unity moves the named texture's offset; this stub ignores both arguments.
		/// </summary>
		public void SetTextureOffset(string name, Vector2 offset) { }
	}

	public struct BoneWeight
	{
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		readonly List<int[]> m_Indices = new List<int[]> { new int[0] };
		readonly List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Bounds bounds { get; set; }
		public int vertexCount { get { return m_Vertices.Length; } }

		public int subMeshCount
		{
			get { return m_Indices.Count; }
			set
			{
				while (m_Indices.Count < value) { m_Indices.Add(new int[0]); m_Topology.Add(MeshTopology.Triangles); }
				while (m_Indices.Count > value && value > 0) { m_Indices.RemoveAt(m_Indices.Count - 1); m_Topology.RemoveAt(m_Topology.Count - 1); }
			}
		}

		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (int[] sub in m_Indices) all.AddRange(sub);
				return all.ToArray();
			}
			set { subMeshCount = 1; m_Indices[0] = (int[])value.Clone(); m_Topology[0] = MeshTopology.Triangles; }
		}

		public int[] GetTriangles(int submesh) { return (int[])m_Indices[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }
		public int[] GetIndices(int submesh) { return (int[])m_Indices[submesh].Clone(); }
		public MeshTopology GetTopology(int submesh) { return m_Topology[submesh]; }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			if (submesh >= subMeshCount) subMeshCount = submesh + 1;
			m_Indices[submesh] = (int[])indices.Clone();
			m_Topology[submesh] = topology;
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public static class Resources
	{
		public static AsyncOperation UnloadUnusedAssets() { GC.Collect(); return new AsyncOperation(); }

		// A text file under Resources (its path without extension); any other asset is missing art, a blank one named after it.
		public static Object Load(string path, Type type)
		{
			string file = System.IO.Path.Combine(Application.dataPath, "Resources", path + ".txt");
			if (type == typeof(TextAsset))
			{
				return System.IO.File.Exists(file) ? new TextAsset(System.IO.File.ReadAllText(file)) { name = path } : null;
			}
			if (!typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
			{
				return null;
			}
			// Where Unity gives null for a path with no asset, this stub hands back a blank
			// instance.
			var asset = (Object)Activator.CreateInstance(type);
			asset.name = path;
			return asset;
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static void UnloadAsset(Object asset) { }
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class TextAsset : Object
	{
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; internal set; } = "";
	}

	public class Font : Object
	{
		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
