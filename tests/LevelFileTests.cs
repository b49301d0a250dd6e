/*
 * Works the New Level, Save and Load buttons and the dialogs they open, answering each dialog
 * through the editor's thread. It then checks the level the editor holds and the bytes of the
 * saved file. Each test runs on its own instance, and so with its own temporary file name, which
 * is deleted once the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace LevelEditor.Tests
{
	/// <summary>New Level, Save and Load through the toolbar and their dialogs.</summary>
	public class LevelFileTests : IDisposable
	{
		/// <summary>
		/// A new GUID for each instance keeps the tests' files apart. File.Delete in Dispose does
		/// not throw when a test never saved.
		/// </summary>
		private readonly string file = Path.Combine(Path.GetTempPath(), "level" + Guid.NewGuid().ToString("N") + ".lvl");

		public void Dispose()
		{
			File.Delete(file);
		}

		private static void NewLevel(Editor editor, string width, string height)
		{
			Form dialog = editor.Dialog();
			// Post returns without waiting, as OK may open a message box that would block the call
			// until it is closed.
			editor.Post(() =>
			{
				dialog.Controls["TextBox_Width"].Text = width;
				dialog.Controls["TextBox_Height"].Text = height;
				((Button)dialog.Controls["Button_OK"]).PerformClick();
			});
		}

		private static void SaveAndLoad(Editor editor, string file)
		{
			editor.ClickButton("Button_Save");
			editor.AnswerFileDialog(file);
			editor.ClickButton("Load_Button");
			editor.AnswerFileDialog(file);
		}

		[Fact]
		public void NewLevelRefusesSizesOutsideOneTo1024AndCancelKeepsTheLevel()
		{
			using (Editor editor = new Editor())
			{
				editor.ClickButton("Button_NewLevel");
				Form dialog = editor.Dialog();
				// Seven bad sizes: an empty width, a non-number, 0, 1025, an empty height, -5 and
				// 2000. Each brings a message box captioned Caption, whose accept button leads
				// back to the same New Level dialog.
				foreach (string[] size in new[] { new[] { "", "10" }, new[] { "ten", "10" }, new[] { "0", "10" }, new[] { "1025", "10" }, new[] { "10", "" }, new[] { "10", "-5" }, new[] { "10", "2000" } })
				{
					NewLevel(editor, size[0], size[1]);
					Form message = editor.Dialog();
					Assert.NotSame(dialog, message);
					Assert.Equal("Caption", editor.Run(() => message.Text));
					editor.Post(() => ((Button)message.AcceptButton).PerformClick());
					Assert.Same(dialog, editor.Dialog());
				}
				editor.Run(() => ((Button)dialog.CancelButton).PerformClick());
				editor.Frames();
				Assert.False(editor.Run(() => dialog.Visible));
				// After Cancel the editor keeps the starting 64 by 64 level.
				Assert.Equal(64, editor.Level.width);
				Assert.Equal(64, editor.Level.height);
			}
		}

		[Fact]
		public void ALevelSavedAndLoadedBackIsTheSameLevel()
		{
			using (Editor editor = new Editor())
			{
				lvlformat.clvlformat level = editor.Level;
				// The copy is taken before the change, and the same change is made to it, so it is
				// the level expected back after the load.
				int[,] heights = (int[,])level.heightMap.Clone();
				editor.Run(() =>
				{
					level.heightMap[5, 60] = 300;
					heights[5, 60] = 300;
					for (int i = 0; i < 10; i++)
					{
						level.spawnVertices.Add(100 + i);
					}
					level.numOfSpawnVerts = 10;
					level.castleSpawned = true;
					level.castleLoc = new Vector3(21, 31, 30);
				});
				editor.ClickButton("Button_Save");
				editor.AnswerFileDialog(file);

				byte[] saved = File.ReadAllBytes(file);
				// The 16449 bytes are width and height, 8; 64 * 64 heights of 4 bytes each, 16384;
				// the spawn count, 4; ten spawn vertices, 40; the castle flag, 1; and the castle's
				// three floats, 12.
				Assert.Equal(16449, saved.Length);
				Assert.Equal(64, BitConverter.ToInt32(saved, 0));
				Assert.Equal(64, BitConverter.ToInt32(saved, 4));
				// Heights are stored row by row, so heightMap[5, 60] sits at 8 + (60 * 64 + 5) * 4
				// = 15388. The castle flag sits at 16436, and the castle's y, 31, at 16441,
				// between its x and z.
				Assert.Equal(300, BitConverter.ToInt32(saved, 8 + (60 * 64 + 5) * 4));
				Assert.Equal(10, BitConverter.ToInt32(saved, 8 + 16384));
				Assert.Equal(1, saved[8 + 16384 + 4 + 40]);
				Assert.Equal(31f, BitConverter.ToSingle(saved, 16449 - 8));

				// Slash clears the level first, so whatever matches afterwards came from the file.
				editor.Press("slash");
				editor.ClickButton("Load_Button");
				editor.AnswerFileDialog(file);
				level = editor.Level;
				Assert.Equal(heights, level.heightMap);
				Assert.Equal(Enumerable.Range(100, 10), level.spawnVertices.Cast<int>());
				Assert.Equal(10, level.numOfSpawnVerts);
				Assert.True(level.castleSpawned);
				Assert.Equal(new Vector3(21, 31, 30), level.castleLoc);
			}
		}

		[Fact]
		public void AWideNewLevelSavesLoadsAndClears()
		{
			using (Editor editor = new Editor())
			{
				editor.ClickButton("Button_NewLevel");
				NewLevel(editor, "100", "50");
				lvlformat.clvlformat level = editor.Level;
				Assert.Equal(100, level.width);
				Assert.Equal(50, level.height);
				Assert.All(level.heightMap.Cast<int>(), h => Assert.Equal(0, h));
				Assert.Equal(100 * 50, editor.Field<CustomVertex.PositionNormalColored[]>("vertices").Length);
				// Each of the 99 by 49 cells between vertices takes two triangles of three
				// indices, 29106 indices in all.
				Assert.Equal(99 * 49 * 6, editor.Field<int[]>("indices").Length);

				editor.Run(() =>
				{
					level.heightMap[99, 0] = 7;
					level.heightMap[0, 49] = -3;
				});
				SaveAndLoad(editor, file);
				// The file is 20013 bytes: with no spawn vertices and no castle placed, nothing
				// follows the count and the flag byte.
				Assert.Equal(8 + 100 * 50 * 4 + 4 + 1, new FileInfo(file).Length);
				level = editor.Level;
				Assert.Equal(100, level.width);
				Assert.Equal(50, level.height);
				Assert.Equal(7, level.heightMap[99, 0]);
				Assert.Equal(-3, level.heightMap[0, 49]);
				// Vertex 99 is x 99, y 0 in a row of 100, and its Z is that height.
				Assert.Equal(7, editor.Field<CustomVertex.PositionNormalColored[]>("vertices")[99].Z);

				editor.Press("slash");
				Assert.All(editor.Level.heightMap.Cast<int>(), h => Assert.Equal(0, h));
			}
		}

		[Fact]
		public void LoadHeightDataReadsTheRawFileMirrored()
		{
			using (Editor editor = new Editor())
			{
				// The path starts from the src/bin/Debug folder that Editor made current, so it
				// names src/heightdata.raw.
				byte[] raw = File.ReadAllBytes(@"../../heightdata.raw");
				editor.Run(() => editor.Form.LoadHeightData());
				int[,] heights = editor.Level.heightMap;
				for (int y = 0; y < 64; y++)
				{
					for (int x = 0; x < 64; x++)
					{
						// Each byte is divided by 50, rounding down, and both axes are reversed.
						// The byte at row 0, column 0 lands in heights[63, 63], and a byte of 120
						// gives 2.
						Assert.Equal(raw[y * 64 + x] / 50, heights[63 - x, 63 - y]);
					}
				}
			}
		}
	}
}
