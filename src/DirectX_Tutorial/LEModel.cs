using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DirectX_Tutorial
{
	// This is a simple Model class which does virtually nothing special, 
	// however it can be used as a basic starting point for loading your model.
	internal class LEModel
	{
		public Mesh m_model = null; // Used to hold our model.
		/// <summary>
		/// Each entry is a Material with its ambient colour copied from the diffuse colour, in the
		/// order the model file lists them.
		/// </summary>
		public ArrayList m_materials = new ArrayList();
		public ArrayList m_textureIds = new ArrayList();
		public ModelTypes type;

		public LEModel()
		{
		}
	}
}
