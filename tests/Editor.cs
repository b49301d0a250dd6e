using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DirectX_Tutorial;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LevelEditor.Tests
{
	/// <summary>
	/// Runs the editor's Main on a thread of its own, as a user starts it, and works its window
	/// with the X display's keyboard and mouse.
	/// </summary>
	internal sealed class Editor : IDisposable
	{
		public readonly WinForm Form;
		private readonly Thread thread;
		private Exception failure;

		public Editor()
		{
			// The code's ..\..\ paths start from the editor's output folder, as in its start command.
			Directory.SetCurrentDirectory(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Editor).Assembly.CodeBase).LocalPath), "..", "..", "..", "src", "bin", "Debug"));
			thread = new Thread(() =>
			{
				try
				{
					typeof(WinForm).Assembly.EntryPoint.Invoke(null, null);
				}
				catch (TargetInvocationException e)
				{
					failure = e.InnerException;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			for (int i = 0; Form == null; i++)
			{
				Assert.True(i < 200 && thread.IsAlive, "the editor did not open: " + failure);
				Thread.Sleep(50);
				Form = Application.OpenForms.OfType<WinForm>().FirstOrDefault(f => f.Visible);
			}
			Point("panel1", new Point(700, 500));
		}

		public lvlformat.clvlformat Level
		{
			get
			{
				return Field<lvlformat.clvlformat>("curLevel");
			}
		}

		/// <summary>Gives the frame loop time to run and to read what was sent.</summary>
		public void Frames(int milliseconds = 200)
		{
			Thread.Sleep(milliseconds);
			Assert.True(thread.IsAlive, "the editor stopped: " + failure);
		}

		/// <summary>Runs on the editor's thread, between two frames or inside a dialog.</summary>
		public T Run<T>(Func<T> action)
		{
			IAsyncResult call = Form.BeginInvoke(action);
			Assert.True(call.AsyncWaitHandle.WaitOne(10000), "the editor did not answer: " + failure);
			return (T)Form.EndInvoke(call);
		}

		public void Run(Action action)
		{
			Run(() => { action(); return 0; });
		}

		/// <summary>Starts on the editor's thread what opens a dialog, so returns before it closes.</summary>
		public void Post(Action action)
		{
			Form.BeginInvoke(action);
			Frames();
		}

		public T Field<T>(string name)
		{
			return Run(() => (T)typeof(WinForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));
		}

		public void Press(string keysym, int milliseconds = 100)
		{
			UserInput.KeyDown(keysym);
			Frames(milliseconds);
			UserInput.KeyUp(keysym);
			Frames(100);
		}

		/// <summary>Moves the pointer to a point of the control, given in its own pixels.</summary>
		public void Point(string control, Point at)
		{
			Control target = Field<Control>(control);
			UserInput.MoveTo(Run(() => target.PointToScreen(at)));
			Frames(100);
		}

		public void Drag(string control, Point from, Point to, uint button = 1)
		{
			Point(control, from);
			UserInput.Button(button, true);
			Frames(100);
			Point(control, to);
			UserInput.Button(button, false);
			Frames(100);
		}

		public void Click(string control, Point at, uint button = 1)
		{
			Drag(control, at, at, button);
		}

		public void ClickButton(string button)
		{
			Click(button, new Point(16, 16));
		}

		/// <summary>
		/// The panel pixel that shows a point of flat ground to the camera as it starts: looking
		/// down from 210 above (50, 55) through the editor's projection, world x to the left.
		/// </summary>
		public Point Ground(float x, float y)
		{
			Matrix projection = Field<Device>("device").Transform.Projection;
			return new Point((int)Math.Round((1 + (50 - x) * projection.M11 / 210) * 790 / 2), (int)Math.Round((1 - (y - 55) * projection.M22 / 210) * 607 / 2));
		}

		/// <summary>The dialog open over the editor, once it shows.</summary>
		public Form Dialog()
		{
			for (int i = 0; i < 100; i++)
			{
				Form dialog = Run(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f != Form && f.Visible));
				if (dialog != null)
				{
					Frames(100);
					return dialog;
				}
				Frames(50);
			}
			throw new TimeoutException("no dialog opened");
		}

		/// <summary>Types the path into the file dialog's name box and presses its Save or Open.</summary>
		public void AnswerFileDialog(string path)
		{
			Form dialog = Dialog();
			Run(() =>
			{
				Label label = dialog.Controls.OfType<Label>().First(l => l.Text == "File name:");
				dialog.Controls.OfType<ComboBox>().First(c => c.Top == label.Top).Text = path;
				((Button)dialog.AcceptButton).PerformClick();
			});
			Frames();
		}

		public void Dispose()
		{
			// Closes what is open, the last opened first, down to the editor itself.
			for (int i = 0; i < 10 && thread.IsAlive; i++)
			{
				Form.BeginInvoke((Action)(() => Application.OpenForms[Application.OpenForms.Count - 1].Close()));
				thread.Join(1000);
			}
			Assert.False(thread.IsAlive, "the editor kept running once closed");
			Assert.Null(failure);
		}
	}
}
