using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DirectX_Tutorial
{
	internal enum ModelTypes: int
	{
		CASTLE = 0, TREE = 1
	};
	// This is a simple Model Loader class which only ever loads one model at a 
	// time.  It loads the model specified by a directory and a filename.  It requires 
	// that you handle the timing of the Mesh.FromFile method which 
	// technically takes time.  You will need to use a Timer class to make sure 
	// that it loads during your loading screen.
	internal class ModelLoader
	{
		private int error;
		private Device d3dDevice;
		private Textures cTex;
		public ArrayList m_models = new ArrayList();

		public ModelLoader()
		{
		}

		public ModelLoader(Device dev, ref Textures tex)
		{
			// Store our device and link our textures object.
			d3dDevice = dev;
			// The Textures object is shared, so every model's texture ids index into the same
			// list.
			cTex = tex;
		}

		public void Load(string dir, string filename, ModelTypes mt)
		{
			// Create a new model object, load the X file.
			LEModel model = new LEModel();
			string path = dir + filename;
			ExtendedMaterial[] mtrl;
			
			try
			{
				model.type = mt;
				model.m_model = Mesh.FromFile(path, MeshFlags.Managed, d3dDevice, out mtrl);
				
				for(int i=0;i<mtrl.Length;i++)
				{
					Material mat = mtrl[i].Material3D;
					// Copying diffuse into ambient lets ambient light tint each surface with its
					// own colour.
					mat.Ambient = mat.Diffuse;
					if(mtrl[i].TextureFilename != null && 
						mtrl[i].TextureFilename != string.Empty)
					{
						// Texture ids are only added for materials that name a texture, so
						// m_textureIds can be shorter than m_materials and the indexes need not
						// line up.
						model.m_textureIds.Add(cTex.Load("..\\..\\Textures\\", mtrl[i].TextureFilename));
					}

					model.m_materials.Add(mat);
				}
				m_models.Add(model);
				
			}
			catch (InvalidCallException f)
			{
				// The error code is kept and the caller told; the model is not added.
				error = f.ErrorCode;
				throw;
			}
		}

	}
}
