/*
 * Runs a Windows Forms terrain editor that renders an editable heightmap grid with Direct3D and
 * reads keyboard and mouse through DirectInput. Main builds the form, loads a bitmap heightmap
 * into curLevel, creates the device and camera, builds the vertex and index buffers from curLevel,
 * then calls OnPaint in a loop until the form is disposed. Each OnPaint draws the grid and the
 * castle model and then polls input, so raising, lowering, clearing, selecting and spawn or castle
 * placement all run once per frame. Any change to curLevel's heights or spawn list shows on screen
 * only after VertexDeclaration and IndiciesDeclaration rebuild the buffers. The toolbar buttons
 * save and load curLevel in a binary layout, start a new level and toggle the spawn-area and
 * castle modes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace DirectX_Tutorial
{
    /// <summary>
    /// Summary description for WinForm.
    /// </summary>
    public class WinForm : System.Windows.Forms.Form
    {
		/// <summary>
		/// Held so the modal new-level dialog has a reference while it is open; it gets this form
		/// as its owner.
		/// </summary>
		private ns_Controls.NewLevel nlForm;

		#region button status checker
		/// <summary>
		/// True while the spawn-area mode is on; a left-drag then adds the covered vertices to the
		/// spawn list instead of selecting them.
		/// </summary>
		private bool SpawnAreaButtonStatus ;
		/// <summary>
		/// True while the castle mode is on; the castle then follows the cursor each frame until a
		/// left click places it.
		/// </summary>
		private bool CastleButtonStatus;
		#endregion

		/// <summary>
		/// Default grid size used for the first curLevel; LoadBitmapHeigthData overwrites both with
		/// the bitmap's dimensions.
		/// </summary>
		private int WIDTH = 64;
		private int HEIGHT = 64;
		/// <summary>
		/// Starts at 255 so the first height read lowers it; together with MaxHeight it sets the
		/// colour bands in VertexDeclaration.
		/// </summary>
		private int MinHeight = 255;


		#region Device Stuff
        private PresentParameters pp;
        private Microsoft.DirectX.Direct3D.Device device;
		private System.ComponentModel.Container components = null;
		#endregion
		#region Vertex Buffer Stuff
        /// <summary>
        /// One vertex per grid point, vertex i + j*width sitting at (i, j, height), so a vertex's X
        /// and Y double as heightMap indices.
        /// </summary>
        private CustomVertex.PositionNormalColored[] vertices;
        private float angle;
        private float zangle;
		private VertexBuffer vb = null;
		#endregion
		#region Index Buffer Stuff
		private int[] indices;
        private IndexBuffer ib = null;
		private int MaxHeight;
		private int[,] heightData;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button Button_Save;
		private System.Windows.Forms.Button Load_Button;
		private lvlformat.clvlformat curLevel;
		#endregion
		#region KeyboardMouse Stuff
        private Microsoft.DirectX.DirectInput.Device keyb = null;
        private Microsoft.DirectX.DirectInput.Device mouse = null;
        /// <summary>
        /// Previous-frame states of F2 and the mouse buttons; comparing them to the current state
        /// makes each press act once instead of every frame.
        /// </summary>
        private bool k_F2 = false;
        private bool m_leftB = false;
        private bool m_rightB = false;
        /// <summary>
        /// Vertex indices into vertices; a single -1 means nothing is selected. After a left press
        /// it holds one corner, after the release MakeBox replaces it with every vertex in the
        /// dragged rectangle.
        /// </summary>
        private int[] selectedVertices;
		private System.Windows.Forms.Button Button_NewLevel;
		#endregion
		private ModelLoader cModelLoader;
		private Textures cTextures;
		private Button SpawnArea_Button;
		private Button Castle_Button;
		ns_Controls.Camera cCamera;

/// <summary>
/// Button Events
/// </summary>
		private void Button_Save_Click(object sender, System.EventArgs e)
        {
			
			int i = 0;
			int j = 0;
			int k = 0;
			Stream myStream ;
			// Writes curLevel as: 4-byte width, 4-byte height, width*height 4-byte heights row by
			// row, 4-byte spawn count, 4 bytes per spawn vertex index, a 1-byte castle flag and,
			// if set, three 4-byte floats for the castle position.
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			// Saving ends any spawn or castle mode so no half-finished placement carries on after
			// the dialog.
			SpawnAreaButtonStatus = false;
			CastleButtonStatus = false;
			saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
			saveFileDialog1.FilterIndex = 2 ;
			saveFileDialog1.RestoreDirectory = true ;

			// With OverwritePrompt off, picking an existing file replaces it without asking.
			saveFileDialog1.OverwritePrompt = false;
			saveFileDialog1.CreatePrompt = false;
			DialogResult DR = saveFileDialog1.ShowDialog();

			if(DR == DialogResult.OK || DR == DialogResult.Yes)
			{
				if((myStream = saveFileDialog1.OpenFile()) != null)
				{
					//write width 4 bytes
					Byte[] FourBytes = new byte[4];
					for(i = 0; i < 4; i++)
					{
						// Shifts by 0, 8, 16 and 24 bits and keeps the low byte each time, so the
						// integer is written low byte first; width 64 becomes 40 00 00 00.
						FourBytes[i] = (Byte)(curLevel.width >> (i*8));
					}
					myStream.Write(FourBytes,0,4);
				
					//write height 4 nytes
					for(i = 0; i < 4; i++)
					{
						FourBytes[i] = (Byte)(curLevel.height >> (i*8));
					}
					myStream.Write(FourBytes,0,4);

					//write heightmap 4*WIDTH*HEIGHT bytes
					//write each height value
					byte[] highArray = new byte[curLevel.width * curLevel.height * 4];
					// Rows (y) are the outer loop and j steps four bytes per column; for width 64,
					// the height at [3,2] lands at bytes 524..527 of highArray, which is file
					// offset 532 after the two 8 header bytes.
					for(i = 0; i < curLevel.height; i++)
					{
						for(j = 0; j < curLevel.width*4; j+=4)
						{
							for(k = 0; k < 4; k++)
							{
									// Each grid row takes width*4 bytes. The height at [j/4, i]
									// starts at byte i*width*4 + j, low byte first.
									highArray[(i*curLevel.width*4)+j+k] = (Byte)(curLevel.heightMap[j/4,i] >> (k*8));
							}
						}
					}
					// Write entire heightmap
					myStream.Write(highArray, 0, 4*curLevel.width*curLevel.height);

					//write number of spawn vertices  4 bytes
					for(i = 0; i < 4; i++)
					{
						FourBytes[i] = (Byte)(curLevel.numOfSpawnVerts >> (i*8));
					}
					myStream.Write(FourBytes,0,4);


					//write spawn vert locations for i numofspawnverts 4*numofspawnverts bytes
					//write each vertex...i.e. 4 bytes * numspawnverts
					highArray = new byte[curLevel.numOfSpawnVerts * 4];
					for(i = 0; i < curLevel.numOfSpawnVerts; i++)
					{
						// The spawn list is cast element by element to int, so each entry must be
						// a boxed int vertex index.
						int tempSpawn = (int)curLevel.spawnVertices[i];
						for(k = 0; k < 4; k++)
						{
							highArray[i*4+k] = (Byte)(tempSpawn >> (k*8));
						}
					}
					// Write entire spawn vert List
					myStream.Write(highArray, 0, 4*curLevel.numOfSpawnVerts);


					//write castle spawned bool 1 byte
					highArray = new byte[1];
					// One byte, 1 or 0, tells the loader whether the 12 castle bytes follow.
					if(curLevel.castleSpawned)
					{
						highArray[0] = 0x01;
					}
					else
					{
						highArray[0] = 0x00;
					}
					myStream.Write(highArray,0,1);

					//if castle spawned write 12  bytes
					if(curLevel.castleSpawned)
					{
						// BitConverter writes the float in the machine's byte order, which on
						// little-endian machines is the same low-byte-first order used above.
						highArray = System.BitConverter.GetBytes(curLevel.castleLoc.X);
						myStream.Write(highArray,0,4);

						highArray = System.BitConverter.GetBytes(curLevel.castleLoc.Y);
						myStream.Write(highArray,0,4);

						highArray = System.BitConverter.GetBytes(curLevel.castleLoc.Z);
						myStream.Write(highArray,0,4);
					}

					myStream.Close();
						
				}

				
			}						
        }

		/// <summary>
		/// Reads the layout Button_Save_Click writes, in the same order, then rebuilds the vertex
		/// and index buffers so the loaded terrain is drawn.
		/// </summary>
		private void Load_Button_Click(object sender, System.EventArgs e)
		{
			Stream Level_Load ;
			int i =0;
			int j =0;
			Byte[] FourBytes = new byte[4] ;
			//load level file
			OpenFileDialog loadFileDialog = new OpenFileDialog();
			loadFileDialog.FilterIndex = 2 ;
			loadFileDialog.RestoreDirectory = true ;
			DialogResult DR = loadFileDialog.ShowDialog();
			// Any spawn or castle mode is dropped so a load never starts in the middle of a
			// placement.
			SpawnAreaButtonStatus = false;
			CastleButtonStatus = false;
			if(DR == DialogResult.OK || DR == DialogResult.Yes)
			{
				
				if((Level_Load = loadFileDialog.OpenFile()) != null)
				{
					Level_Load.Read(FourBytes,0,4);
					// BitConverter reads in the machine's byte order, which on little-endian
					// machines matches the low-byte-first order the save uses.
					curLevel.width = System.BitConverter.ToInt32(FourBytes,0);

					Level_Load.Read(FourBytes,0,4);
					curLevel.height = System.BitConverter.ToInt32(FourBytes,0);

					// The buffer is sized from the width and height just read, before curLevel is
					// replaced by a fresh object of those dimensions.
					byte[] highArray = new byte[curLevel.width * curLevel.height * 4];

					// Replacing curLevel here drops the previous heights, spawn list and castle
					// state; the values read next go into the new object.
					curLevel = new lvlformat.clvlformat(curLevel.width,curLevel.height);

					Level_Load.Read(highArray,0,4*curLevel.width*curLevel.height);
					for(i=0; i < curLevel.height; i++)
					{
						for(j=0; j < curLevel.width*4; j+=4)
						{
							// Mirrors the save loop: the four bytes at i*width*4 + j become the
							// height at column j/4, row i.
							curLevel.heightMap[j/4,i] = System.BitConverter.ToInt32(highArray,(i*curLevel.width*4)+j);
						}
					}

					Level_Load.Read(FourBytes,0,4);
					curLevel.numOfSpawnVerts = System.BitConverter.ToInt32(FourBytes,0);
				
					highArray = new byte[curLevel.numOfSpawnVerts * 4];

					Level_Load.Read(highArray,0,4*curLevel.numOfSpawnVerts);
					for(i = 0; i < curLevel.numOfSpawnVerts; i++)
					{
						curLevel.spawnVertices.Add(System.BitConverter.ToInt32(highArray, i*4));
					}

					FourBytes = new byte[1];
					Level_Load.Read(FourBytes,0,1);
					// ToBoolean treats any nonzero byte as true, so only a zero byte means no
					// castle follows.
					curLevel.castleSpawned = System.BitConverter.ToBoolean(FourBytes,0);

					if(curLevel.castleSpawned)
					{
						FourBytes = new byte[4];
						Level_Load.Read(FourBytes,0,4);
						curLevel.castleLoc.X = System.BitConverter.ToSingle(FourBytes,0);

						Level_Load.Read(FourBytes,0,4);
						curLevel.castleLoc.Y = System.BitConverter.ToSingle(FourBytes,0);


						Level_Load.Read(FourBytes,0,4);
						curLevel.castleLoc.Z = System.BitConverter.ToSingle(FourBytes,0);
					}
			
					Level_Load.Close();

					// The vertex buffer must be rebuilt before the index buffer, since both are
					// sized from the new width and height and OnPaint draws width*height vertices.
					VertexDeclaration();
				

					IndiciesDeclaration();
				}
			}
			

		}

		/// <summary>
		/// Clears the spawn list and castle, ends both modes, then shows the new-level dialog
		/// modally with this form passed in.
		/// </summary>
		private void Button_NewLevel_Click(object sender, System.EventArgs e)
		{
			curLevel.numOfSpawnVerts = 0;
			curLevel.spawnVertices.Clear();
			curLevel.castleSpawned = false;
			SpawnAreaButtonStatus = false;
			CastleButtonStatus = false;
			nlForm = new ns_Controls.NewLevel(this);
			
			nlForm.ShowDialog(this);
			
		}
		/// <summary>
/// Buttons for Spawn and Castle
/// </summary>


		private void SpawnArea_Button_Click(object sender, EventArgs e)
		{
			// Flips spawn mode on or off; castle mode is left as it is.
			if(SpawnAreaButtonStatus == false)
			{
				SpawnAreaButtonStatus = true;

			}
			else
			{
				SpawnAreaButtonStatus = false;
			}
		}

		private void Castle_Button_Click(object sender, EventArgs e)
		{
			// Turning on castle mode first ends spawn mode, so a drag is never taken as a spawn
			// area while placing the castle.
			SpawnAreaButtonStatus = false;
			if(CastleButtonStatus == false)
			{
				CastleButtonStatus = true;
				
			}
			else
			{
				CastleButtonStatus = false;
			}
		}
		#region Initialize Device Stuff

		public void InitializeKeyboard()
        {
            keyb = new Microsoft.DirectX.DirectInput.Device(SystemGuid.Keyboard);
            // NonExclusive and Background let the keyboard be read while other windows also use it
            // and when this window lacks focus; the form handle ties the device to this window.
            keyb.SetCooperativeLevel(this, CooperativeLevelFlags.NonExclusive | CooperativeLevelFlags.Background);
            keyb.Acquire();
        }

        public void InitializeMouse()
        {
            mouse = new Microsoft.DirectX.DirectInput.Device(SystemGuid.Mouse);
            mouse.SetCooperativeLevel(this, CooperativeLevelFlags.NonExclusive | CooperativeLevelFlags.Background);
            mouse.Acquire();
        }
		#endregion
		#region Input Device Reading
		/// <summary>
		/// Polled once per frame from OnPaint. Arrows or WASD move the camera, or turn it with
		/// Shift held; F2 toggles wireframe; Slash flattens the level; Add or [ raises and Subtract
		/// or ] lowers the selected vertices by one unit per frame held.
		/// </summary>
		private void ReadKeyboard()
        {
            KeyboardState keys = null;
            try
            {
                keys = keyb.GetCurrentKeyboardState();
            }
            catch (Microsoft.DirectX.DirectXException)
            {
                bool aLive;
                aLive = true;
                do
                {
                    try
                    {
                        keyb.Acquire();
                        keys = keyb.GetCurrentKeyboardState();
                        aLive = false;
                    }
                    catch (Microsoft.DirectX.DirectInput.InputLostException)
                    {
                        aLive = true;
                    }
                    catch (Microsoft.DirectX.DirectInput.InputException ex)
                    {
                        if (ex != null)
                        {
                            Application.Exit();
                            aLive = false;
                        }
                    }
                } while (aLive == true);
            }
            // The keyboard could not be got back and the program is closing.
            if (keys == null)
            {
                return;
            }

            if (keys[Key.UpArrow] || keys[Key.W])
            {
                // angle and zangle only change here alongside the camera moves.
                angle += 0.03f;
                if (!(keys[Key.LeftShift] || keys[Key.RightShift]))
                {
					cCamera.Move(new Vector3(0,0,1));
                   
                }
                else
                {
                    cCamera.Turn(1,0);
                }
            }
            else if (keys[Key.DownArrow] || keys[Key.S])
            {
                angle -= 0.03f;
                if (!(keys[Key.LeftShift] || keys[Key.RightShift]))
                {
                    cCamera.Move(new Vector3(0,0,-1));
                }
                else
                {
                    cCamera.Turn(-1,0);
                }
            }


            if (keys[Key.RightArrow] || keys[Key.D])
            {
                zangle += 0.03f;
                if (!(keys[Key.LeftShift] || keys[Key.RightShift]))
                {

                    cCamera.Move(new Vector3(-1,0,0));
                }
                else
                {
                    cCamera.Turn(0,-1);
                }
            }
            else if (keys[Key.LeftArrow] || keys[Key.A])
            {
                zangle -= 0.03f;
                if (!(keys[Key.LeftShift] || keys[Key.RightShift]))
                {
                    cCamera.Move(new Vector3(1,0,0));
                }
                else
                {
                    cCamera.Turn(0,1);
                }
            }
            

            // Toggles only on the frame F2 goes down; k_F2 stays true until the key is released,
            // so holding F2 does not flip the fill mode every frame.
            if (keys[Key.F2] && (!k_F2))
            {
                k_F2 = true;
                if (device.RenderState.FillMode == FillMode.WireFrame)
                {
                    device.RenderState.FillMode = FillMode.Solid;
                }
                else
                {
                    device.RenderState.FillMode = FillMode.WireFrame;
                }
            }
            else if (!keys[Key.F2] && k_F2)
            {
                k_F2 = false;
            }
			//Clear
			if (keys[Key.Slash])
			{
				// Flattening resets every height and removes the spawn area and castle, then
				// rebuilds both buffers so the flat grid is drawn.
				for (int i = 0; i < curLevel.height; i++)
				{
					for (int j = 0; j < curLevel.width; j++)
					{
						curLevel.heightMap[j, i] = 0;
					}
				}
				curLevel.numOfSpawnVerts = 0;
				curLevel.spawnVertices.Clear();
				curLevel.castleSpawned = false;
				VertexDeclaration();
				IndiciesDeclaration();
			}

			//Raise
            if (keys[Key.Add] || keys[Key.LeftBracket])
            {
                // Skipped when nothing is selected, either an empty array or the single -1 marker.
                if (selectedVertices.Length > 0 && selectedVertices[0] != -1)
                {
                    for (int i = 0; i < selectedVertices.Length; i++)
                    {
						// A vertex's X and Y are its grid column and row, since VertexDeclaration
						// places vertex i + j*width at (i, j, height).
						curLevel.heightMap[(int)vertices[selectedVertices[i]].X, (int)vertices[selectedVertices[i]].Y] += 1;
                    }
					VertexDeclaration();
					IndiciesDeclaration();
                }
            }
            //Lower
            if (keys[Key.Subtract] || keys[Key.RightBracket])
            {
                if (selectedVertices.Length > 0 && selectedVertices[0] != -1)
                {
                    for (int i = 0; i < selectedVertices.Length; i++)
                    {
						curLevel.heightMap[(int)vertices[selectedVertices[i]].X, (int)vertices[selectedVertices[i]].Y] -= 1;
                    }
                    VertexDeclaration();
					IndiciesDeclaration();
                }
            }
        }
		/// <summary>
		/// Polled once per frame. The wheel moves the camera by 10 along Y; in castle mode the
		/// castle follows the cursor; a left press and release pick two corner vertices and select,
		/// or add to the spawn area, the rectangle between them; a right press clears the
		/// selection.
		/// </summary>
		private void ReadMouse()
        {
            MouseState mState = mouse.CurrentMouseState;

                if (mState.Z > 0)
                {
                    cCamera.Move(new Vector3(0,10,0));
                }

                if (mState.Z < 0)
                {
                    cCamera.Move(new Vector3(0,-10,0));
                }

                int mouse_x, mouse_y, picked;
                byte[] aButtons = mState.GetMouseButtons();
                #region Castle 
                // Runs every frame in castle mode so the drawn castle previews the spot under the
                // cursor before the click that places it.
                if(CastleButtonStatus == true)
				{
					Vector3 rayOrigin, rayDir;
                    rayOrigin = new Vector3(0, 0, 0);
                    rayDir = new Vector3(0, 0, 0);
                    mouse_x = System.Windows.Forms.Cursor.Position.X;
                    mouse_y = System.Windows.Forms.Cursor.Position.Y;

                    System.Windows.Forms.Control cntrl = System.Windows.Forms.Control.FromHandle(Handle);

                    // Get the bounding rectangle.
                    Rectangle cntrlBounds = cntrl.RectangleToScreen(cntrl.DisplayRectangle);

                    // Converts the cursor from screen coordinates to this form's client area;
                    // GetWorldRay then shifts it into the render panel.
                    mouse_x -= cntrlBounds.X;
                    mouse_y -= cntrlBounds.Y;

                    GetWorldRay(out rayOrigin, out rayDir, mouse_x, mouse_y);


                    // Find Hit Triangle
                    Microsoft.DirectX.Direct3D.IntersectInformation ii;
                    FindHitTriangle(out picked, out ii, rayOrigin, rayDir);

                    // Set selected vertex
                    selectedVertices = new int[1];
                    // The selection is cleared each castle frame, so the release that follows the
                    // placing click finds -1 and does nothing.
                    selectedVertices[0] = -1;
                    if (picked != -1)
                    {
                        // Uses the first index of the hit triangle, so the castle snaps to a grid
                        // point at a fixed height of 30.
                        curLevel.castleLoc.X = vertices[indices[picked]].X;
                        curLevel.castleLoc.Y = vertices[indices[picked]].Y;
						curLevel.castleLoc.Z = 30;
                    }
                    else
                    {
						// Off the terrain, the castle is put at the ray origin plus the direction
						// scaled by the camera's Z distance, with height 0.
						rayOrigin += rayDir*cCamera.EyePos.Z;
	                    curLevel.castleLoc.X = rayOrigin.X;
						curLevel.castleLoc.Y = rayOrigin.Y;
						curLevel.castleLoc.Z = 0;		
					}
				}
                
                #endregion Castle
				// Acts only on the frame the left button goes down; m_leftB holds it until
				// release.
				if (aButtons[0] != 0 && !m_leftB)
				{

					System.Windows.Forms.Form foundForm = this.FindForm();
					

                    // Only perform the code if the user has left clicked the window and not the console
					if(foundForm != this)
					{
						return;
					}
					m_leftB = true;
                    Vector3 rayOrigin, rayDir;
                    rayOrigin = new Vector3(0, 0, 0);
                    rayDir = new Vector3(0, 0, 0);
					mouse_x = System.Windows.Forms.Cursor.Position.X;
                    mouse_y = System.Windows.Forms.Cursor.Position.Y;

                    System.Windows.Forms.Control cntrl = System.Windows.Forms.Control.FromHandle(Handle);

                    // Get the bounding rectangle.
                    Rectangle cntrlBounds = cntrl.RectangleToScreen(cntrl.DisplayRectangle);

                    mouse_x -= cntrlBounds.X;
                    mouse_y -= cntrlBounds.Y;

                    // Clicks above the panel's top edge fall on the toolbar and are not picked.
                    if (mouse_y >= panel1.Top)
                    {
                        GetWorldRay(out rayOrigin, out rayDir, mouse_x, mouse_y);


                        // Find Hit Triangle
                        Microsoft.DirectX.Direct3D.IntersectInformation ii;
                        FindHitTriangle(out picked, out ii, rayOrigin, rayDir);

                        // Set selected vertex
                        selectedVertices = new int[1];
                        selectedVertices[0] = -1;
                        if (picked != -1)
                        {
							// In castle mode the click fixes the castle at its previewed spot and
							// ends the mode; otherwise the nearest vertex becomes the first
							// corner.
							if(CastleButtonStatus == true)
							{
								CastleButtonStatus = false;
								curLevel.castleSpawned = true;
							}
							else
							{
								SetSelectedVertex(picked, ii, 0);
							}
                            
                        }
                    }

				}
                else if (aButtons[0] == 0 && m_leftB)
                {
					System.Windows.Forms.Form foundForm = this.FindForm();


					// Only perform the code if the user has left clicked the window and not the console
					if(foundForm != this)
					{
						return;
					}

                    m_leftB = false;
					Vector3 rayOrigin, rayDir;
                    rayOrigin = new Vector3(0, 0, 0);
                    rayDir = new Vector3(0, 0, 0);
                    mouse_x = System.Windows.Forms.Cursor.Position.X;
                    mouse_y = System.Windows.Forms.Cursor.Position.Y;

                    System.Windows.Forms.Control cntrl = System.Windows.Forms.Control.FromHandle(Handle);

                    // Get the bounding rectangle.
                    Rectangle cntrlBounds = cntrl.RectangleToScreen(cntrl.DisplayRectangle);

                    mouse_x -= cntrlBounds.X;
                    mouse_y -= cntrlBounds.Y;

                    if (mouse_y >= panel1.Top)
                    {
                        GetWorldRay(out rayOrigin, out rayDir, mouse_x, mouse_y);


                        // Find Hit Triangle
                        Microsoft.DirectX.Direct3D.IntersectInformation ii;
                        FindHitTriangle(out picked, out ii, rayOrigin, rayDir);

                        // Set last selected vertex, unless the press picked nothing or a right
                        // click has dropped it since
                        if (picked != -1 && selectedVertices.Length > 0 && selectedVertices[0] != -1)
                        {
                            int tmp = selectedVertices[0];
                            selectedVertices = new int[2];
                            selectedVertices[0] = tmp;
                            SetSelectedVertex(picked, ii, 1);
							// In spawn mode every vertex inside the rectangle is appended to the
							// spawn list, coloured crimson and uploaded, then the selection is
							// emptied; otherwise MakeBox turns the two corners into the selection.
							if(SpawnAreaButtonStatus)
							{
								int minVert = selectedVertices[0];
								int maxVert = selectedVertices[1];
								for(int i = 0; i < indices.Length; i++)
								{
									if(CheckVertRect(vertices[indices[i]].X,vertices[indices[i]].Y,minVert,maxVert))
									{
										curLevel.spawnVertices.Add(indices[i]);
									}
								}
								curLevel.numOfSpawnVerts = curLevel.spawnVertices.Count;
								IndicateSpawnArea();
								vb.SetData(vertices, 0, 0);
								IndiciesDeclaration();

								selectedVertices = new int[0];
							}
							else
							{
								MakeBox();
							}
                        }
                    }
                }

                // Right press drops the selection back to the -1 marker; a later left release then
                // finds no first corner.
                if (aButtons[1] != 0 && !m_rightB)
                {
                
                    m_rightB = true;
                    selectedVertices = new int[1];
                    selectedVertices[0] = -1;
                }
                else if (aButtons[1] == 0 && m_rightB)
                {
                    m_rightB = false;
                }
            
		}

		#endregion
		#region Utility Functions

		/// <summary>
		/// Builds a picking ray from a pixel. x and y become -1..1 across the viewport and are
		/// divided by the projection's scale terms, giving a view-space direction with Z = 1; for
		/// viewport width 790, x = 395 maps to 0, the centre.
		/// </summary>
		public void GetWorldRay(out Vector3 rayOrigin, out Vector3 rayDir, int x, int y)
        {
            // Get the Viewport
            Viewport vp = device.Viewport;
            int width, height;
            width = vp.Width;
            height = device.Viewport.Height;
            // The caller's y is relative to the form's client area; the device renders into
            // panel1, which sits below the toolbar, so its Top is taken off. The panel's left edge
            // is at 0, so x needs no shift.
            y = y - panel1.Top;
            // Get Projection Matrix
            Matrix projMatrix = device.Transform.Projection;

            Vector3 ray;
            ray.X = ((2 * x / (float)width) - 1) / projMatrix.M11;
            ray.Y = -((2 * y / (float)height) - 1) / projMatrix.M22;
            ray.Z = 1;

            Matrix viewMatrix = device.Transform.View;
            Matrix viewMatrixInv = Matrix.Invert(viewMatrix);

            // Rotates the view-space direction into world space by the inverse view matrix's upper
            // 3x3, using Direct3D's row-vector convention.
            rayDir.X = ray.X * viewMatrixInv.M11 + ray.Y * viewMatrixInv.M21 + ray.Z * viewMatrixInv.M31;
            rayDir.Y = ray.X * viewMatrixInv.M12 + ray.Y * viewMatrixInv.M22 + ray.Z * viewMatrixInv.M32;
            rayDir.Z = ray.X * viewMatrixInv.M13 + ray.Y * viewMatrixInv.M23 + ray.Z * viewMatrixInv.M33;

            // The inverse view matrix's translation row is the camera's world position, where the
            // ray starts.
            rayOrigin.X = viewMatrixInv.M41;
            rayOrigin.Y = viewMatrixInv.M42;
            rayOrigin.Z = viewMatrixInv.M43;
        }

        /// <summary>
        /// Tests each triangle of the index list in order and returns the first one the ray hits.
        /// picked is the offset of its first index, a multiple of 3; if none is hit, picked is -1
        /// and ii is empty.
        /// </summary>
        public void FindHitTriangle(out int picked, out Microsoft.DirectX.Direct3D.IntersectInformation ii, Vector3 rayOrigin, Vector3 rayDir)
        {
            Vector3 v0, v1, v2;
            for (int i = 0; i < indices.Length; i+=3)
            {
                v0 = vertices[indices[i]].Position;
                v1 = vertices[indices[i+1]].Position;
                v2 = vertices[indices[i+2]].Position;
                if (Microsoft.DirectX.Direct3D.Geometry.IntersectTri(v0, v1, v2, rayOrigin, rayDir, out ii))
                {
                    picked = i;
                    return;
                }
            }
            ii = new Microsoft.DirectX.Direct3D.IntersectInformation();
            picked = -1;
        }

        /// <summary>
        /// Rebuilds the hit point from the barycentric U and V in ii and stores whichever of the
        /// three triangle corners lies closest into selectedVertices[index]; the caller must have
        /// sized the array so index is valid.
        /// </summary>
        public void SetSelectedVertex(int picked, Microsoft.DirectX.Direct3D.IntersectInformation ii, int index)
        {
            Vector3 hitPoint, v;
            Vector3 v1 = vertices[indices[picked]].Position;
            Vector3 v2 = vertices[indices[picked + 1]].Position;
            Vector3 v3 = vertices[indices[picked + 2]].Position;

            hitPoint = v1 + ii.U * (v2 - v1) + ii.V * (v3 - v1);

            v = hitPoint - v1;
            float distance1 = v.Length();
            v = hitPoint - v2;
            float distance2 = v.Length();
            v = hitPoint - v3;
            float distance3 = v.Length();

            // Example: distances 1.2, 0.5 and 0.9 take the else branch, and since 0.9 is not below
            // 0.5 the second corner is chosen. When two distances tie, the later corner in the
            // comparison wins.
            if (distance1 < distance2)
            {
                if (distance3 < distance1)  //the third vertex is the closest
                {
                    selectedVertices[index] = indices[picked + 2];
                }
                else  //the first vertex is the closest   
                {
                    selectedVertices[index] = indices[picked];
                }
            }
            else
            {
                if (distance3 < distance2) // the third vertex is close
                {
                    selectedVertices[index] = indices[picked + 2];
                }
                else // the second vertex is the closest
                {
                    selectedVertices[index] = indices[picked + 1];
                }
            }
        }

        /// <summary>
        /// Replaces the two-corner selection with every vertex whose X,Y falls in the rectangle
        /// they span; selectedVertices must hold two valid vertex indices when it is called.
        /// </summary>
        public void MakeBox()
        {
            System.Collections.Generic.LinkedList<int> tmpVertices = new System.Collections.Generic.LinkedList<int>(); 
            // Walks the index list rather than the vertex array, so a vertex is added once for
            // each triangle it belongs to.
            for (int i = 0; i < indices.Length; i++)
            {
                if (CheckVertRect(vertices[indices[i]].X, vertices[indices[i]].Y, selectedVertices[0], selectedVertices[1]))
                {
                    tmpVertices.AddLast(indices[i]);
                }
            }

            selectedVertices = new int[tmpVertices.Count];

            System.Collections.Generic.LinkedListNode<int> tmp = tmpVertices.First;
            int j = 0;
            while (tmp != null)
            {
                selectedVertices[j] = tmp.Value;
                tmp = tmp.Next;
                j++;

            }
        }

        /// <summary>
        /// zero and one are vertex indices; their X,Y span the rectangle. Corners are sorted so the
        /// drag can go either way, and edges are inclusive: corners (5,2) and (1,7) give x 1..5, y
        /// 2..7.
        /// </summary>
        public bool CheckVertRect(float x, float y, int zero, int one)
        {
            Vector2 vOne, vTwo;
			vOne.X = vertices[zero].X;
			vOne.Y = vertices[zero].Y;
			vTwo.X = vertices[one].X;
			vTwo.Y = vertices[one].Y;


			float x1;
			float x2;
			float y1;
			float y2;
			if(vOne.X <= vTwo.X)
			{
				x1 = vOne.X;
				x2 = vTwo.X;
			}
			else
			{
				x1 = vTwo.X;
				x2 = vOne.X;
			}
			if(vOne.Y <= vTwo.Y)
			{
				y1 = vOne.Y;
				y2 = vTwo.Y;
			}
			else
			{
				y1 = vTwo.Y;
				y2 = vOne.Y;
			}

			if((x >= x1 && x <= x2) && (y >= y1 && y <= y2))
			{
				return true;
			}

			return false;
        }
		#endregion

        public WinForm()
        {
            InitializeComponent();
            // The first level is 64 by 64; the selection starts as the -1 marker meaning nothing
            // picked.
            curLevel = new lvlformat.clvlformat(WIDTH,HEIGHT);
            selectedVertices = new int[1];
            selectedVertices[0] = -1;
			SpawnAreaButtonStatus = false;
			CastleButtonStatus = false;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Replaces the heightmap with a w by h grid of zeros and sets curLevel's size; the buffers
        /// still show the old grid until VertexDeclaration and IndiciesDeclaration run.
        /// </summary>
        public void CreateNewHeightMap(int w, int h)
        {
            // init height data
            curLevel.heightMap = new int[w, h];

            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    curLevel.heightMap[i, j] = 0;
                }

            }
            curLevel.width = w;
            curLevel.height = h;  
        }

        /// <summary>
        /// Reads one byte per grid point from a raw file, divides it by 50 so heights run 0 to 5,
        /// and stores it flipped on both axes while tracking the height range.
        /// </summary>
        public void LoadHeightData()
        {
            heightData = new int[WIDTH, HEIGHT];
            FileStream heightFile = new FileStream(@"..\..\heightdata.raw", FileMode.Open, FileAccess.Read);
            BinaryReader myBinReader = new BinaryReader(heightFile);
            for (int y = 0; y < HEIGHT; y++)
			{
				for (int x = 0; x < WIDTH; x++)
				{
					int tmpHeight = myBinReader.ReadByte()/50;
					curLevel.heightMap[(WIDTH-1)-x, (HEIGHT-1)-y] = tmpHeight;
					if (tmpHeight < MinHeight)
					{
						MinHeight = tmpHeight;
					}
					if (tmpHeight > MaxHeight)
					{
						MaxHeight = tmpHeight;
					}
				}
			}
			myBinReader.Close();
		}

        public void LoadBitmapHeigthData()
        {
            int DATA_OFFSET;
            FileStream heightFile = new FileStream(@"..\..\heightmap.bmp", FileMode.Open, FileAccess.Read);
            BinaryReader myBinReader = new BinaryReader(heightFile);

            // Skips the first 10 bytes of the bitmap header; the next four give the offset of the
            // pixel data.
            myBinReader.Read(new byte[10],0,10);

            DATA_OFFSET = myBinReader.ReadInt32();

            // Skips the four-byte header size; width and height follow, which brings the read
            // position to byte 26.
            myBinReader.Read(new byte[4],0,4);

            WIDTH = myBinReader.ReadInt32();
            HEIGHT = myBinReader.ReadInt32();

            // curLevel takes the bitmap's dimensions before any heights are written into it.
            curLevel = new lvlformat.clvlformat(WIDTH,HEIGHT);

            // Skips the rest of the header up to the pixel data, which is DATA_OFFSET minus the 26
            // bytes already read.
            myBinReader.Read(new byte[DATA_OFFSET-26],0,DATA_OFFSET-26);

            for (int y = 0; y < HEIGHT; y++)
			{
				for (int x = 0; x < WIDTH; x++)
				{
					// Reads three bytes per pixel with no row padding, which matches a 24-bit
					// bitmap whose width*3 is a multiple of four. The three channels sum to
					// 0..765, and dividing by 8 gives heights 0..95.
					int tmpHeight = myBinReader.ReadByte();
                    tmpHeight += myBinReader.ReadByte();
                    tmpHeight += myBinReader.ReadByte();

                    tmpHeight = tmpHeight/8;
					// Bitmap rows are stored bottom first; both axes are flipped as the values are
					// stored.
					curLevel.heightMap[(WIDTH-1)-x, (HEIGHT-1) - y] = tmpHeight;
					if (tmpHeight < MinHeight)
					{
						MinHeight = tmpHeight;
					}
					if (tmpHeight > MaxHeight)
					{
						MaxHeight = tmpHeight;
					}
				}
			}
			myBinReader.Close();
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WinForm));
			this.panel1 = new System.Windows.Forms.Panel();
			this.Button_Save = new System.Windows.Forms.Button();
			this.Load_Button = new System.Windows.Forms.Button();
			this.Button_NewLevel = new System.Windows.Forms.Button();
			this.SpawnArea_Button = new System.Windows.Forms.Button();
			this.Castle_Button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(0, 38);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(790, 607);
			this.panel1.TabIndex = 0;
			// 
			// Button_Save
			// 
			this.Button_Save.BackgroundImage = global::ns_Controls.Properties.Resources.saveHS;
			this.Button_Save.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.Button_Save.Location = new System.Drawing.Point(50, 0);
			this.Button_Save.Name = "Button_Save";
			this.Button_Save.Size = new System.Drawing.Size(32, 32);
			this.Button_Save.TabIndex = 2;
			this.Button_Save.UseVisualStyleBackColor = true;
			this.Button_Save.Click += new System.EventHandler(this.Button_Save_Click);
			// 
			// Load_Button
			// 
			this.Load_Button.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Load_Button.BackgroundImage")));
			this.Load_Button.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.Load_Button.Location = new System.Drawing.Point(88, 0);
			this.Load_Button.Name = "Load_Button";
			this.Load_Button.Size = new System.Drawing.Size(32, 32);
			this.Load_Button.TabIndex = 3;
			this.Load_Button.UseVisualStyleBackColor = true;
			this.Load_Button.Click += new System.EventHandler(this.Load_Button_Click);
			// 
			// Button_NewLevel
			// 
			this.Button_NewLevel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Button_NewLevel.BackgroundImage")));
			this.Button_NewLevel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.Button_NewLevel.Location = new System.Drawing.Point(12, 0);
			this.Button_NewLevel.Name = "Button_NewLevel";
			this.Button_NewLevel.Size = new System.Drawing.Size(32, 32);
			this.Button_NewLevel.TabIndex = 1;
			this.Button_NewLevel.UseVisualStyleBackColor = true;
			this.Button_NewLevel.Click += new System.EventHandler(this.Button_NewLevel_Click);
			// 
			// SpawnArea_Button
			// 
			this.SpawnArea_Button.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("SpawnArea_Button.BackgroundImage")));
			this.SpawnArea_Button.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.SpawnArea_Button.Location = new System.Drawing.Point(126, 0);
			this.SpawnArea_Button.Name = "SpawnArea_Button";
			this.SpawnArea_Button.Size = new System.Drawing.Size(32, 32);
			this.SpawnArea_Button.TabIndex = 4;
			this.SpawnArea_Button.UseVisualStyleBackColor = true;
			this.SpawnArea_Button.Click += new System.EventHandler(this.SpawnArea_Button_Click);
			// 
			// Castle_Button
			// 
			this.Castle_Button.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Castle_Button.BackgroundImage")));
			this.Castle_Button.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.Castle_Button.Location = new System.Drawing.Point(164, 0);
			this.Castle_Button.Name = "Castle_Button";
			this.Castle_Button.Size = new System.Drawing.Size(32, 32);
			this.Castle_Button.TabIndex = 5;
			this.Castle_Button.UseVisualStyleBackColor = true;
			this.Castle_Button.Click += new System.EventHandler(this.Castle_Button_Click);
			// 
			// WinForm
			// 
			this.ClientSize = new System.Drawing.Size(792, 646);
			this.Controls.Add(this.Castle_Button);
			this.Controls.Add(this.SpawnArea_Button);
			this.Controls.Add(this.Button_NewLevel);
			this.Controls.Add(this.Load_Button);
			this.Controls.Add(this.Button_Save);
			this.Controls.Add(this.panel1);
			this.Name = "WinForm";
			this.Text = "Evrivel Defense Level Editor";
			this.ResumeLayout(false);

		}

        

        public void InitializeDevice()
        {
            pp = new PresentParameters();
            // The device renders windowed into panel1, so the toolbar above it stays a normal
            // control; a 16-bit depth buffer is created with it.
            pp.Windowed = true;
            pp.SwapEffect = SwapEffect.Discard;
            pp.AutoDepthStencilFormat = DepthFormat.D16;
            pp.EnableAutoDepthStencil = true;

            this.device = new Microsoft.DirectX.Direct3D.Device(0, DeviceType.Hardware, panel1, CreateFlags.HardwareVertexProcessing, pp);
			// Culling is off so the terrain shows from either side.
			device.RenderState.CullMode = Cull.None;

			// Textures is created first because the model loader is given it.
			cTextures = new Textures(device);
			cModelLoader = new ModelLoader(device,ref cTextures);
        }
        
        private void CameraPositioning()
        {
			// The camera starts 210 units along +Z looking at (50,55,0); the terrain lies in the
			// XY plane with height along Z, so it is seen from above.
			cCamera = new ns_Controls.Camera(new Vector3(50f,55f,210f), new Vector3(50f,55f,0), new Vector3(0, 1, 0));
			// The projection uses a 45-degree field of view, the form's aspect ratio and depth
			// from 1 to 2500; GetWorldRay reads this matrix back.
			device.Transform.Projection = Matrix.PerspectiveFovLH((float)(Math.PI / 4), (float)this.Width / this.Height, 1f, 2500f);
            device.Transform.View = Matrix.LookAtLH(cCamera.EyePos, cCamera.TargetPos, cCamera.Up);
            device.RenderState.Lighting = true;
			device.Lights[0].Type = LightType.Directional;
            device.Lights[0].Diffuse = System.Drawing.Color.FromArgb(55,55,55);
            device.Lights[0].Position = new Vector3(1, 1, 1);
			device.Lights[0].Direction = new Vector3(1,1,-1);
            device.Lights[0].Update();
            device.Lights[0].Enabled = true;

			device.Lights[1].Type = LightType.Directional;
			device.Lights[1].Position = new Vector3(0,0,1);
			device.Lights[1].Direction = new Vector3(-1,-1,-1);
			device.Lights[1].Diffuse = System.Drawing.Color.FromArgb(20,20,20);
			device.Lights[1].Update();
			device.Lights[1].Enabled = true;

            device.RenderState.Ambient = System.Drawing.Color.White;
			device.RenderState.CullMode = Cull.None;

			// Wireframe is the starting fill mode; F2 switches between it and solid.
			device.RenderState.FillMode = FillMode.WireFrame;
        }
        
		/// <summary>
		/// Called at the start of each frame so camera moves from the last input poll take effect.
		/// </summary>
		private void UpdateCamera()
        {
            device.Transform.View = Matrix.LookAtLH(cCamera.EyePos, cCamera.TargetPos, cCamera.Up);
        }

        /// <summary>
        /// Rebuilds the whole vertex buffer from curLevel: positions, height-band colours, normals
        /// and spawn colouring. It must run after any change to the heights, the grid size or the
        /// device.
        /// </summary>
        public void VertexDeclaration()
        {
            if (vb != null)
            {
                // The old buffer is released before a new one sized width*height replaces it.
                vb.Dispose();
            }
            vb = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), curLevel.width * curLevel.height, device, Usage.Dynamic | Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Default);

            vertices = new CustomVertex.PositionNormalColored[curLevel.width * curLevel.height];
            for (int i = 0; i < curLevel.width; i++)
            {
                for (int j = 0; j < curLevel.height; j++)
                {
					vertices[i + j * curLevel.width].Position = new Vector3(i, j, curLevel.heightMap[i, j]);

                    // Colour bands split MinHeight..MaxHeight into quarters with integer division.
                    // For 0..95 the limits are 23, 47 and 71: blue below 23, green below 47,
                    // burlywood below 71, white above.
                    if (curLevel.heightMap[i,j] < (MinHeight + (MaxHeight-MinHeight)/4))
                    {
                        vertices[i + j * curLevel.width].Color = System.Drawing.Color.Blue.ToArgb();
                    }
                    else if (curLevel.heightMap[i, j] < (MinHeight + (MaxHeight - MinHeight)*2 / 4))
                    {
                        vertices[i + j * curLevel.width].Color = System.Drawing.Color.Green.ToArgb();
                    }
                    else if (curLevel.heightMap[i, j] < (MinHeight + (MaxHeight - MinHeight)*3 / 4))
                    {
                        vertices[i + j * curLevel.width].Color = System.Drawing.Color.BurlyWood.ToArgb();
                    }
                    else
                    {
                        vertices[i + j * curLevel.width].Color = System.Drawing.Color.White.ToArgb();
                    }


                }
            }
            // Normals come from the cross product of the slopes along X and Y, central differences
            // inside the grid and one-sided at its edges. On flat ground inside the grid dx =
            // (2,0,0) and dy = (0,2,0), giving (0,0,4), which faces the camera.
            for (int i = 0; i < curLevel.width; i++)
            {
                for (int j = 0; j < curLevel.height; j++)
                {
                    Vector3 dx, dy;
                    if (i > 0)
                    {
                        if (i < curLevel.width - 1)
                        {
                            dx = vertices[(i + 1) + j * curLevel.width].Position - vertices[(i - 1) + j * curLevel.width].Position;
                        }
                        else
                        {
                            dx = vertices[i + j * curLevel.width].Position - vertices[(i - 1) + j * curLevel.width].Position;
                        }
                    }
                    else
                    {
                        if (i < curLevel.width - 1)
                        {
                            dx = vertices[(i + 1) + j * curLevel.width].Position - vertices[i + j * curLevel.width].Position;
                        }
                        else
                        {
                            dx = Vector3.Empty;
                        }
                    }
                    if (j > 0)
                    {
                        if (j < curLevel.height - 1)
                        {
                            dy = vertices[i + (j + 1) * curLevel.width].Position - vertices[i + (j - 1) * curLevel.width].Position;
                        }
                        else
                        {
                            dy = vertices[i + j * curLevel.width].Position - vertices[i + (j - 1) * curLevel.width].Position;
                        }
                    }
                    else
                    {
                        if (j < curLevel.height - 1)
                        {
                            dy = vertices[i + (j + 1) * curLevel.width].Position - vertices[i + j * curLevel.width].Position;
                        }
                        else
                        {
                            dy = Vector3.Empty;
                        }
                    }
                    vertices[i + j * curLevel.width].Normal = Vector3.Cross(dx, dy);
                }
            }

			// Spawn colouring is applied after the band colours and before upload, so spawn
			// vertices stay crimson through every rebuild.
			IndicateSpawnArea();
            vb.SetData(vertices, 0, 0);


        }
		/// <summary>
		/// Builds two triangles per grid cell, six indices each, (width-1)*(height-1)*6 in all. For
		/// width 64 the cell at (0,0) gives 65, 1, 0 and 65, 0, 64.
		/// </summary>
		public void IndiciesDeclaration()
		{
            if (ib != null)
            {
                ib.Dispose();
            }
            ib = new IndexBuffer(typeof(int), (curLevel.width - 1) * (curLevel.height - 1) * 6, device, Usage.WriteOnly, Pool.Default);
            indices = new int[(curLevel.width - 1) * (curLevel.height - 1) * 6];
            for (int i = 0; i < curLevel.width - 1; i++)
            {
                for (int j = 0; j < curLevel.height - 1; j++)
                {
                    indices[(i + j * (curLevel.width - 1)) * 6] = (i + 1) + (j + 1) * curLevel.width;
                    indices[(i + j * (curLevel.width - 1)) * 6 + 1] = (i + 1) + j * curLevel.width;
                    indices[(i + j * (curLevel.width - 1)) * 6 + 2] = i + j * curLevel.width;
                    indices[(i + j * (curLevel.width - 1)) * 6 + 3] = (i + 1) + (j + 1) * curLevel.width;
                    indices[(i + j * (curLevel.width - 1)) * 6 + 4] = i + j * curLevel.width;
                    indices[(i + j * (curLevel.width - 1)) * 6 + 5] = i + (j + 1) * curLevel.width;

                }
             }

			
			ib.SetData(indices, 0, 0);
		}
		/// <summary>
		/// Loads the castle model; OnPaint draws whatever model is at position 0 of the loader's
		/// list.
		/// </summary>
		public void LoadModels()
        {
			cModelLoader.Load(@"..\..\Models\","castlemedium.X",ModelTypes.CASTLE);
		}
		/// <summary>
		/// Colours every vertex on the spawn list crimson in the vertices array only; the caller
		/// uploads the array to the vertex buffer.
		/// </summary>
		public void IndicateSpawnArea()
		{
			for(int i = 0; i < curLevel.spawnVertices.Count; i++)
			{
				int j = (int) curLevel.spawnVertices[i];
				vertices[j].Color = System.Drawing.Color.Crimson.ToArgb();
			}
		}
        /// <summary>
        /// Called directly every loop iteration from Main with null arguments, so it must not use
        /// e. It draws the terrain, then the model, presents the frame and only then polls keyboard
        /// and mouse.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            UpdateCamera();

            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, System.Drawing.Color.Black, 1.0f, 0);
            device.BeginScene();

            device.VertexFormat = CustomVertex.PositionNormalColored.Format;
            device.SetStreamSource(0, vb, 0);
            device.Indices = ib;

            device.Transform.World = Matrix.Identity;
            // Draws width*height vertices and one triangle per three indices from the buffers
            // VertexDeclaration and IndiciesDeclaration built.
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, curLevel.width * curLevel.height, 0, indices.Length / 3);
			for(int i = 0; i < ((LEModel)cModelLoader.m_models[0]).m_materials.Count; i++)
			{
				if(((LEModel)cModelLoader.m_models[0]).type == ModelTypes.CASTLE)
				{
					// The castle is drawn only once placed or while castle mode previews it;
					// otherwise each of its subsets is skipped.
					if(curLevel.castleSpawned == false && CastleButtonStatus == false)
					{
						continue;
					}
					// The world transform moves the castle to castleLoc; it stays set for the
					// remaining subsets of this frame.
					Matrix trans = Matrix.Translation(curLevel.castleLoc);
					device.SetTransform(TransformType.World, trans);
				
					Material material = (Material)((LEModel)cModelLoader.m_models[0]).m_materials[i];

					device.Material = material;
					device.SetTexture(0, (BaseTexture)cTextures.m_textures[(int)((LEModel)cModelLoader.m_models[0]).m_textureIds[i]]);
					((LEModel)cModelLoader.m_models[0]).m_model.DrawSubset(i);
					continue;
				}
				device.Material = (Material)((LEModel)cModelLoader.m_models[0]).m_materials[i];
				device.SetTexture(0, (BaseTexture)cTextures.m_textures[(int)((LEModel)cModelLoader.m_models[0]).m_textureIds[i]]);
				((LEModel)cModelLoader.m_models[0]).m_model.DrawSubset(i);
			}
			// Texture and material are reset so the next frame's terrain is drawn with neither.
			device.SetTexture(0, null);
			device.Material = new Material();
            device.EndScene();

            device.Present();

            this.ReadKeyboard();
            this.ReadMouse();
            
            
            this.Update();
            // Invalidate asks Windows for another paint, on top of the direct calls from the loop
            // in Main.
            this.Invalidate();
        }
        
		[STAThread]
		static void Main()
        {
            using (WinForm frm = new WinForm())
            {
                // Order matters: input devices bind to the form's handle; the bitmap load sets
                // curLevel's size; the device must exist before the camera sets its transforms and
                // before the buffers and models are built.
                frm.InitializeKeyboard();
                frm.InitializeMouse();
                frm.LoadBitmapHeigthData();
                frm.InitializeDevice();
                frm.CameraPositioning();
                frm.VertexDeclaration();
				frm.IndiciesDeclaration();
				frm.LoadModels();

                frm.Invalidate();
                frm.Update();
                frm.Show();
                frm.Focus();
                

                // The render loop calls OnPaint, then lets DoEvents handle window messages;
                // closing the form disposes it and ends the loop.
                while (!frm.IsDisposed)
                {

                    frm.OnPaint(null);
                    System.Windows.Forms.Application.DoEvents();

                }
            }

        }
    }
}
