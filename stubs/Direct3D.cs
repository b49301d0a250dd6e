// Stands in for Managed DirectX 1.1 (Microsoft.DirectX.Direct3D) here. The device keeps what is
// set on it and draws nothing; picking's ray test and the .X file's materials are real.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware }
	public enum CreateFlags { HardwareVertexProcessing }
	public enum SwapEffect { Discard }
	public enum DepthFormat { D16 }
	public enum Cull { None }
	public enum FillMode { WireFrame, Solid }
	public enum LightType { Directional }
	public enum PrimitiveType { TriangleList }
	public enum TransformType { World }
	public enum MeshFlags { Managed }
	public enum Pool { Default }
	public enum LockFlags { }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	[Flags] public enum Usage { WriteOnly = 8, Dynamic = 512 }
	[Flags] public enum VertexFormats { Position = 2, Normal = 16, Diffuse = 64 }

	public class PresentParameters
	{
		public bool Windowed { get; set; }
		public SwapEffect SwapEffect { get; set; }
		public DepthFormat AutoDepthStencilFormat { get; set; }
		public bool EnableAutoDepthStencil { get; set; }
	}

	public struct Viewport
	{
		public int Width;
		public int Height;
	}

	public class Transforms
	{
		public Matrix World { get; set; }
		public Matrix View { get; set; }
		public Matrix Projection { get; set; }
	}

	public class RenderStateManager
	{
		public Cull CullMode { get; set; }
		public bool Lighting { get; set; }
		public Color Ambient { get; set; }
		public FillMode FillMode { get; set; }
	}

	public class Light
	{
		public LightType Type { get; set; }
		public Color Diffuse { get; set; }
		public Vector3 Position { get; set; }
		public Vector3 Direction { get; set; }
		public bool Enabled { get; set; }

		public void Update()
		{
		}
	}

	public class LightsCollection
	{
		private Light[] lights = new Light[8];

		public Light this[int index]
		{
			get
			{
				if (lights[index] == null)
				{
					lights[index] = new Light();
				}
				return lights[index];
			}
		}
	}

	public struct Material
	{
		public Color Diffuse { get; set; }
		public Color Ambient { get; set; }
	}

	public class BaseTexture
	{
	}

	public class Texture : BaseTexture
	{
	}

	public class Device
	{
		private Control renderWindow;
		private VertexBuffer streamSource;
		private BaseTexture[] textures = new BaseTexture[8];
		private Stopwatch refresh = Stopwatch.StartNew();

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			this.renderWindow = renderWindow;
			Transform = new Transforms();
			RenderState = new RenderStateManager();
			Lights = new LightsCollection();
		}

		public Transforms Transform { get; private set; }
		public RenderStateManager RenderState { get; private set; }
		public LightsCollection Lights { get; private set; }
		public VertexFormats VertexFormat { get; set; }
		public IndexBuffer Indices { get; set; }
		public Material Material { get; set; }

		// The viewport covers the client area of the control that the device renders into.
		public Viewport Viewport
		{
			get
			{
				Viewport vp;
				vp.Width = renderWindow.ClientSize.Width;
				vp.Height = renderWindow.ClientSize.Height;
				return vp;
			}
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			streamSource = streamData;
		}

		public void SetTexture(int stage, BaseTexture texture)
		{
			textures[stage] = texture;
		}

		public void SetTransform(TransformType state, Matrix matrix)
		{
			Transform.World = matrix;
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		// Waits for the display's next refresh, 60 a second, as the default presentation
		// interval does, so that what the editor does each frame keeps its pace.
		public void Present()
		{
			long wait = 1000 / 60 - refresh.ElapsedMilliseconds;
			if (wait > 0)
			{
				Thread.Sleep((int)wait);
			}
			refresh.Restart();

			// Mono paints a window only once no paint of the form that asks for one every frame
			// is waiting, which is never, so the render window and the other windows, dialogs
			// among them, are painted here. The form itself is painting already.
			foreach (Form form in Application.OpenForms)
			{
				if (form != renderWindow.FindForm())
				{
					form.Update();
				}
				foreach (Control child in form.Controls)
				{
					Paint(child);
				}
			}
		}

		private static void Paint(Control control)
		{
			control.Update();
			foreach (Control child in control.Controls)
			{
				Paint(child);
			}
		}

		// Draws nothing, but refuses a call whose indices fall outside the vertices it names or
		// outside the vertex buffer, as the runtime does.
		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
			int[] indices = (int[])Indices.Data;
			for (int i = startIndex; i < startIndex + primCount * 3; i++)
			{
				if (indices[i] < minVertexIndex || indices[i] >= minVertexIndex + numVertices || baseVertex + indices[i] >= streamSource.Count)
				{
					throw new InvalidCallException("index " + indices[i] + " is outside the vertices drawn");
				}
			}
		}
	}

	// Buffers keep their size and the data last set on them.
	public class Resource : IDisposable
	{
		public object Data { get; private set; }

		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			Data = data;
		}

		public void Dispose()
		{
		}
	}

	public class VertexBuffer : Resource
	{
		public int Count { get; private set; }

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			Count = numVerts;
		}
	}

	public class IndexBuffer : Resource
	{
		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
		{
		}
	}

	public class CustomVertex
	{
		public struct PositionNormalColored
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
			public float X, Y, Z;
			public int Color;

			public Vector3 Position
			{
				get
				{
					return new Vector3(X, Y, Z);
				}
				set
				{
					X = value.X;
					Y = value.Y;
					Z = value.Z;
				}
			}

			public Vector3 Normal { get; set; }
		}
	}

	public struct ExtendedMaterial
	{
		public Material Material3D { get; set; }
		public string TextureFilename { get; set; }
	}

	public class Mesh
	{
		// A Material block of a text .X file: its diffuse RGBA, then anything up to its end,
		// where a TextureFilename block may stand. Template declarations hold no numbers.
		private static readonly Regex materialBlock = new Regex(
			@"\bMaterial\b[^{};]*\{\s*([-+.\deE]+)\s*;\s*([-+.\deE]+)\s*;\s*([-+.\deE]+)\s*;\s*([-+.\deE]+)\s*;[^{}]*" +
			@"(?:\bTextureFilename\b[^{}]*\{\s*""([^""]*)""[^{}]*\}[^{}]*)?\}");

		private Mesh()
		{
		}

		public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
		{
			string text;
			try
			{
				text = File.ReadAllText(filename);
			}
			catch (IOException e)
			{
				throw new InvalidCallException(e.Message);
			}
			if (!Regex.IsMatch(text, @"^xof \d{4}txt "))
			{
				throw new InvalidCallException(filename + " is not a text .X file");
			}

			MatchCollection blocks = materialBlock.Matches(text);
			materials = new ExtendedMaterial[blocks.Count];
			for (int i = 0; i < blocks.Count; i++)
			{
				GroupCollection g = blocks[i].Groups;
				Material material = new Material();
				material.Diffuse = Color.FromArgb(Channel(g[4].Value), Channel(g[1].Value), Channel(g[2].Value), Channel(g[3].Value));
				materials[i].Material3D = material;
				if (g[5].Success)
				{
					materials[i].TextureFilename = g[5].Value.Replace(@"\\", @"\");
				}
			}
			return new Mesh();
		}

		private static int Channel(string value)
		{
			float channel = float.Parse(value, CultureInfo.InvariantCulture);
			return (int)Math.Round(Math.Max(0, Math.Min(1, channel)) * 255);
		}

		public void DrawSubset(int attributeID)
		{
		}
	}

	public class TextureLoader
	{
		public static Texture FromFile(Device device, string srcFile)
		{
			using (FileStream stream = new FileStream(srcFile, FileMode.Open, FileAccess.Read))
			{
				new Bitmap(stream).Dispose();
			}
			return new Texture();
		}
	}

	public struct IntersectInformation
	{
		public float Dist;
		public float U;
		public float V;
	}

	public class Geometry
	{
		// Möller and Trumbore's test, both faces. U and V weigh p1 and p2 against p0; Dist is
		// in lengths of rayDirection.
		public static bool IntersectTri(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 rayPosition, Vector3 rayDirection, out IntersectInformation intersectInformation)
		{
			intersectInformation = new IntersectInformation();
			Vector3 edge1 = p1 - p0;
			Vector3 edge2 = p2 - p0;
			Vector3 p = Vector3.Cross(rayDirection, edge2);
			float det = Vector3.Dot(edge1, p);
			if (det == 0)
			{
				return false;
			}
			Vector3 t = rayPosition - p0;
			float u = Vector3.Dot(t, p) / det;
			if (u < 0 || u > 1)
			{
				return false;
			}
			Vector3 q = Vector3.Cross(t, edge1);
			float v = Vector3.Dot(rayDirection, q) / det;
			if (v < 0 || u + v > 1)
			{
				return false;
			}
			float dist = Vector3.Dot(edge2, q) / det;
			if (dist < 0)
			{
				return false;
			}
			intersectInformation.U = u;
			intersectInformation.V = v;
			intersectInformation.Dist = dist;
			return true;
		}
	}

	public class InvalidCallException : DirectXException
	{
		public InvalidCallException(string message) : base(message)
		{
			ErrorCode = unchecked((int)0x8876086C);
		}
	}
}
