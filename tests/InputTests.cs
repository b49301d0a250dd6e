/*
 * Drives the running editor through Editor. Each test opens its own copy of the editor, sends key
 * presses, pointer moves and button clicks, and gives the frame loop time to read them. It then
 * reads the editor's private fields by reflection and checks the camera, the selection, the
 * heights, the spawn area and the castle. Most tests press slash first, which the last test shows
 * flattens the terrain and clears the spawn area and the castle. Ground maps points of flat ground
 * as the starting camera sees them, so its pixels hit the intended vertex only on that flat
 * terrain.
 */
using System.Drawing;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace LevelEditor.Tests
{
	/// <summary>Keys and clicks on the running editor, read through DirectInput.</summary>
	public class InputTests
	{
		/// <summary>
		/// Index of the grid vertex at (x, y) in the starting level, 64 vertices a row: Vertex(40,
		/// 45) is 40 + 45 * 64 = 2920.
		/// </summary>
		private static int Vertex(int x, int y)
		{
			return x + y * 64;
		}

		/// <summary>
		/// Callers compare this after Distinct, so repeated entries of one vertex do not make a
		/// check fail.
		/// </summary>
		private static int[] Selected(Editor editor)
		{
			return editor.Field<int[]>("selectedVertices");
		}

		[Fact]
		public void KeysAndWheelMoveAndTurnTheCameraAndPickingFollows()
		{
			using (Editor editor = new Editor())
			{
				editor.Press("slash");
				ns_Controls.Camera camera = editor.Field<ns_Controls.Camera>("cCamera");
				// Ground gives the pixel for the starting camera, so this click must pick exactly
				// the vertex at (40, 45).
				editor.Click("panel1", editor.Ground(40, 45));
				Assert.Equal(new[] { Vertex(40, 45) }, Selected(editor).Distinct());

				editor.Press("w");
				Assert.Equal(50, camera.EyePos.X);
				Assert.True(camera.EyePos.Y > 56, "W moves the camera up the screen");
				// After W has moved the eye, the same pixel looks at other ground, so a selection
				// other than vertex 2920 shows that picking uses the moved camera.
				editor.Click("panel1", editor.Ground(40, 45));
				Assert.NotEqual(new[] { Vertex(40, 45) }, Selected(editor).Distinct());

				float y = camera.EyePos.Y;
				editor.Press("Left");
				Assert.True(camera.EyePos.X > 50, "Left moves the camera to the screen's left, world +x");
				Assert.Equal(y, camera.EyePos.Y);

				Vector3 eye = camera.EyePos;
				float azimuth = camera.Azimuth;
				// Shift is held around the whole press. The DirectInput stub gives both Shift keys
				// one key code, so the left one stands for either.
				UserInput.KeyDown("Shift_L");
				editor.Press("Up");
				UserInput.KeyUp("Shift_L");
				Assert.Equal(eye, camera.EyePos);
				Assert.True(camera.Azimuth > azimuth, "Shift with Up turns the camera");

				// X buttons 4 and 5 are the wheel's two directions, and a press with its release
				// is one notch. One notch moves the eye's Z by 10, and the other notch moves it
				// back, compared to 3 decimal places.
				UserInput.Button(4, true);
				UserInput.Button(4, false);
				editor.Frames();
				Assert.Equal(eye.Z - 10, camera.EyePos.Z, 3);
				UserInput.Button(5, true);
				UserInput.Button(5, false);
				editor.Frames();
				Assert.Equal(eye.Z, camera.EyePos.Z, 3);
			}
		}

		[Fact]
		public void F2SwitchesTheFillModeOncePerPress()
		{
			using (Editor editor = new Editor())
			{
				Device device = editor.Field<Device>("device");
				Assert.Equal(FillMode.WireFrame, device.RenderState.FillMode);
				// F2 stays down through four 50 ms waits. The mode changing once and staying Solid
				// shows the switch acts on the press, not on every frame the key is down.
				UserInput.KeyDown("F2");
				for (int i = 0; i < 4; i++)
				{
					editor.Frames(50);
					Assert.Equal(FillMode.Solid, device.RenderState.FillMode);
				}
				UserInput.KeyUp("F2");
				editor.Frames();
				editor.Press("F2");
				Assert.Equal(FillMode.WireFrame, device.RenderState.FillMode);
			}
		}

		[Fact]
		public void ADragSelectsARectangleThatRaisesAndLowersUntilARightClick()
		{
			using (Editor editor = new Editor())
			{
				editor.Press("slash");
				// The drag runs from the far corner back to the near one, and both corners are
				// inside the selection: x 40 to 45 and y 45 to 50, 36 vertices.
				editor.Drag("panel1", editor.Ground(45, 50), editor.Ground(40, 45));
				int[] inside = (from x in Enumerable.Range(40, 6) from y in Enumerable.Range(45, 6) select Vertex(x, y)).ToArray();
				Assert.Equal(inside.OrderBy(v => v), Selected(editor).Distinct().OrderBy(v => v));

				// The array is read only once, so the checks below see the editor's changes only
				// because it writes into this same array. [42, 47] is inside the selection, [39,
				// 47] is one column left of it and [42, 51] one row above it.
				int[,] heights = editor.Level.heightMap;
				editor.Press("bracketleft");
				Assert.True(heights[42, 47] > 0, "[ raises the selection");
				Assert.Equal(0, heights[39, 47]);
				Assert.Equal(0, heights[42, 51]);
				editor.Press("KP_Add");
				int raised = heights[42, 47];
				editor.Press("bracketright");
				editor.Press("KP_Subtract");
				Assert.True(heights[42, 47] < raised, "] and numpad - lower it");

				editor.Click("panel1", editor.Ground(20, 20), 3);
				// A right click leaves the selection as the single entry -1, after which [ changes
				// no height.
				Assert.Equal(new[] { -1 }, Selected(editor));
				int kept = heights[42, 47];
				editor.Press("bracketleft");
				Assert.Equal(kept, heights[42, 47]);

				// A right click during a drag drops the selection, and the release selects nothing.
				editor.Point("panel1", editor.Ground(45, 50));
				UserInput.Button(1, true);
				// Click moves the pointer first, so the held left button's drag ends at (40, 45)
				// before the right button goes down and up.
				editor.Click("panel1", editor.Ground(40, 45), 3);
				UserInput.Button(1, false);
				editor.Frames();
				Assert.Equal(new[] { -1 }, Selected(editor));
			}
		}

		[Fact]
		public void APressOnTheToolbarStripPicksNothing()
		{
			using (Editor editor = new Editor())
			{
				editor.Press("slash");
				// Back the camera off until the strip's line of sight would fall on the terrain.
				ns_Controls.Camera camera = editor.Field<ns_Controls.Camera>("cCamera");
				// S is held, checked every 50 ms, until the eye is at y -45 or below or 100 checks
				// have passed.
				UserInput.KeyDown("s");
				for (int i = 0; i < 100 && camera.EyePos.Y > -45; i++)
				{
					editor.Frames(50);
				}
				UserInput.KeyUp("s");
				editor.Frames();
				// 18 pixels above the panel's top edge lies the toolbar strip. A click there
				// leaves the selection at -1, while a click 2 pixels inside the panel picks a
				// vertex.
				editor.Click("panel1", new Point(400, -18));
				Assert.Equal(new[] { -1 }, Selected(editor));
				editor.Click("panel1", new Point(400, 2));
				Assert.NotEqual(-1, Selected(editor)[0]);
			}
		}

		[Fact]
		public void TheSpawnAreaButtonThenADragMarksTheSpawnArea()
		{
			using (Editor editor = new Editor())
			{
				editor.Press("slash");
				editor.ClickButton("SpawnArea_Button");
				// The drag from (10, 10) to (12, 13) covers x 10 to 12 and y 10 to 13, which is 12
				// vertices, each turned Crimson. The vertex at (13, 10), one column past the area,
				// keeps its colour.
				editor.Drag("panel1", editor.Ground(10, 10), editor.Ground(12, 13));

				lvlformat.clvlformat level = editor.Level;
				int[] area = (from x in Enumerable.Range(10, 3) from y in Enumerable.Range(10, 4) select Vertex(x, y)).ToArray();
				Assert.Equal(area.OrderBy(v => v), level.spawnVertices.Cast<int>().Distinct().OrderBy(v => v));
				// The count must match the list's own length, repeats included, since only the
				// area check uses Distinct.
				Assert.Equal(level.spawnVertices.Count, level.numOfSpawnVerts);
				CustomVertex.PositionNormalColored[] vertices = editor.Field<CustomVertex.PositionNormalColored[]>("vertices");
				Assert.All(area, v => Assert.Equal(Color.Crimson.ToArgb(), vertices[v].Color));
				Assert.NotEqual(Color.Crimson.ToArgb(), vertices[Vertex(13, 10)].Color);
				Assert.Empty(Selected(editor));
			}
		}

		[Fact]
		public void TheCastleFollowsTheCursorAndAClickPlacesIt()
		{
			using (Editor editor = new Editor())
			{
				editor.Press("slash");
				editor.ClickButton("Castle_Button");
				lvlformat.clvlformat level = editor.Level;
				// The castle stands on the first corner of the triangle under the cursor.
				editor.Point("panel1", editor.Ground(30.5f, 20.5f));
				// (30.5, 20.5) lies in the cell between (30, 20) and (31, 21), and the castle goes
				// to (31, 21). Swapping the cursor's coordinates swaps the castle's, so it follows
				// both axes.
				Assert.Equal(new Vector3(31, 21, 30), level.castleLoc);
				editor.Point("panel1", editor.Ground(20.5f, 30.5f));
				Assert.Equal(new Vector3(21, 31, 30), level.castleLoc);
				Assert.False(level.castleSpawned);

				editor.Click("panel1", editor.Ground(20.5f, 30.5f));
				Assert.True(level.castleSpawned);
				Assert.False(editor.Field<bool>("CastleButtonStatus"));
				// Once the castle is placed, moving the cursor leaves it where it is.
				editor.Point("panel1", editor.Ground(30.5f, 20.5f));
				Assert.Equal(new Vector3(21, 31, 30), level.castleLoc);
				// The stub's SetTransform stores any matrix as World, so this checks that the last
				// transform set in a frame was the castle's translation.
				Assert.Equal(Matrix.Translation(level.castleLoc), editor.Field<Device>("device").Transform.World);
			}
		}

		[Fact]
		public void SlashClearsTheHeightsTheSpawnAreaAndTheCastle()
		{
			using (Editor editor = new Editor())
			{
				lvlformat.clvlformat level = editor.Level;
				// Run makes the changes on the editor's thread between two frames, so they do not
				// happen while a frame runs.
				editor.Run(() =>
				{
					level.spawnVertices.Add(Vertex(1, 1));
					level.numOfSpawnVerts = 1;
					level.castleSpawned = true;
				});
				editor.Press("slash");
				Assert.All(level.heightMap.Cast<int>(), h => Assert.Equal(0, h));
				Assert.Empty(level.spawnVertices);
				Assert.Equal(0, level.numOfSpawnVerts);
				Assert.False(level.castleSpawned);
			}
		}
	}
}
