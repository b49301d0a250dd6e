using DirectX_Tutorial;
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
				Assert.Equal(63 * 63 * 6, editor.Field<int[]>("indices").Length);
				Assert.NotNull(editor.Field<VertexBuffer>("vb"));
				Assert.NotNull(editor.Field<IndexBuffer>("ib"));

				LEModel castle = (LEModel)Assert.Single(editor.Field<ModelLoader>("cModelLoader").m_models);
				Assert.Equal(ModelTypes.CASTLE, castle.type);
				Material material = (Material)Assert.Single(castle.m_materials);
				Assert.Equal(material.Diffuse, material.Ambient);
				Assert.Equal(0, Assert.Single(castle.m_textureIds));
				Assert.Single(editor.Field<Textures>("cTextures").m_textures);
				editor.Frames();
			}
		}

		[Fact]
		public void AModelFileThatCannotBeReadAddsNoModel()
		{
			using (Editor editor = new Editor())
			{
				ModelLoader models = editor.Field<ModelLoader>("cModelLoader");
				editor.Run(() => models.Load(@"..\..\Models\", "missing.X", ModelTypes.CASTLE));
				Assert.Single(models.m_models);
			}
		}
	}
}
