/*
 * Checks the editor end to end. Building an Editor loads a 64 by 64 heightmap, fills its vertex
 * and index arrays and buffers, and loads one castle model with one material and one texture. The
 * second test writes small text .X meshes to the temp directory, loads them through the same model
 * loader and counts the models after each call.
 */
using System;
using System.IO;
using DirectX_Tutorial;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace LevelEditor.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainLoadsTheHeightmapAndTheCastleAndRunsFrames()
		{
			using (Editor editor = new Editor())
			{
				lvlformat.clvlformat level = editor.Level;
				Assert.Equal(64, level.width);
				Assert.Equal(64, level.height);
				// heightmap.bmp is a hill: black at its corners, near white at its middle.
				Assert.Equal(0, level.heightMap[0, 0]);
				Assert.Equal(93, level.heightMap[31, 31]);
				Assert.Equal(64 * 64, editor.Field<CustomVertex.PositionNormalColored[]>("vertices").Length);
				// A 64 by 64 grid has 63 by 63 cells, each two triangles of three indices: 23814
				// indices.
				Assert.Equal(63 * 63 * 6, editor.Field<int[]>("indices").Length);
				Assert.NotNull(editor.Field<VertexBuffer>("vb"));
				Assert.NotNull(editor.Field<IndexBuffer>("ib"));

				LEModel castle = (LEModel)Assert.Single(editor.Field<ModelLoader>("cModelLoader").m_models);
				Assert.Equal(ModelTypes.CASTLE, castle.type);
				Material material = (Material)Assert.Single(castle.m_materials);
				Assert.Equal(material.Diffuse, material.Ambient);
				Assert.Equal(0, Assert.Single(castle.m_textureIds));
				Assert.Single(editor.Field<Textures>("cTextures").m_textures);

				// The projection keeps the window's proportions.
				Matrix projection = editor.Field<Device>("device").Transform.Projection;
				// In a perspective projection M11 is M22 divided by the aspect ratio, so M22 / M11
				// gives width over height, compared here to four decimal places.
				Assert.Equal(editor.Run(() => (float)editor.Form.Width / editor.Form.Height), projection.M22 / projection.M11, 4);
				editor.Frames();
			}
		}

		[Fact]
		public void TheModelLoaderAddsAModelOnceWhateverItsMaterialsAndReportsOneItCannotRead()
		{
			using (Editor editor = new Editor())
			{
				ModelLoader models = editor.Field<ModelLoader>("cModelLoader");
				string dir = Path.GetTempPath();
				File.WriteAllText(Path.Combine(dir, "two.X"), "xof 0303txt 0032\nMesh two {\n Material {\n  1.0;0.0;0.0;1.0;;\n }\n Material {\n  0.0;1.0;0.0;1.0;;\n }\n}\n");
				File.WriteAllText(Path.Combine(dir, "none.X"), "xof 0303txt 0032\nMesh none {\n}\n");
				editor.Run(() => models.Load(dir, "two.X", ModelTypes.TREE));
				// The castle from construction is model 0, so the mesh with two Material blocks
				// becomes model 1 and keeps both materials.
				Assert.Equal(2, models.m_models.Count);
				Assert.Equal(2, ((LEModel)models.m_models[1]).m_materials.Count);
				editor.Run(() => models.Load(dir, "none.X", ModelTypes.TREE));
				// A mesh with no materials is still added as a model.
				Assert.Equal(3, models.m_models.Count);

				Exception error = editor.Run(() => Record.Exception(() => models.Load(@"..\..\Models\", "missing.X", ModelTypes.CASTLE)));
				Assert.IsType<InvalidCallException>(error);
				Assert.Equal(3, models.m_models.Count);
			}
		}
	}
}
