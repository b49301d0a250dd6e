using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DirectX_Tutorial
{
	// This Class loads and stores our textures.  To load a texture you simply 
	// use Load and give it a directory and a file name that 
	// you want to texture with.  An integer value is returned which points to 
	// the index of your stored texture.  To access it you would use 
	// Texture = m_textures[intIndex]
	internal class Textures
	{
		private Device d3dDevice;
		public ArrayList m_textures = new ArrayList();

		public Textures()
		{
		}

		public Textures(Device dev)
		{
			// Store our device internally, and use it to load our textures.
			d3dDevice = dev;
		}

		/// <summary>
		/// Returns the index of the texture in m_textures; the file is read from dir + filename
		/// with no separator added, so dir must end with one.
		/// </summary>
		public int Load(string dir, string filename)
		{
			string path = dir + filename;
			Texture tex = TextureLoader.FromFile(d3dDevice, path);

			// Comparison is by reference, so a freshly loaded texture only matches an entry if it
			// is the same object already stored.
			int cnt = Equal(tex);
			if (cnt == -1)
			{
				m_textures.Add(tex);
				return (m_textures.Count - 1);
			}
			else
				return cnt;
		}

		/// <summary>
		/// Returns -1 when no stored texture matches, otherwise the first matching index.
		/// </summary>
		public int Equal(Texture tex)
		{
			//finds if same as one already loaded
			for(int i=0;i<m_textures.Count;i++)
			{
				Texture ctex = (Texture)m_textures[i];
				if(ctex == tex)
					return i;
			}
			return -1;
		}
	}
}
