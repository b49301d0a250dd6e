// Stands in for Managed DirectX 1.1 (Microsoft.DirectX.DirectInput) here. The keyboard and the
// mouse are read from the window given to SetCooperativeLevel: the key and wheel messages of
// every control inside it, and Control.MouseButtons.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	[Flags] public enum CooperativeLevelFlags { NonExclusive = 2, Background = 8 }

	// The window's key messages do not tell the two Shift keys apart, so either reads as both.
	public enum Key
	{
		A = Keys.A, D = Keys.D, S = Keys.S, W = Keys.W, F2 = Keys.F2,
		UpArrow = Keys.Up, DownArrow = Keys.Down, LeftArrow = Keys.Left, RightArrow = Keys.Right,
		LeftShift = Keys.ShiftKey, RightShift = Keys.ShiftKey,
		Add = Keys.Add, Subtract = Keys.Subtract, Slash = Keys.OemQuestion,
		LeftBracket = Keys.OemOpenBrackets, RightBracket = Keys.OemCloseBrackets
	}

	public class SystemGuid
	{
		public static readonly Guid Keyboard = new Guid("6F1D2B61-D5A0-11CF-BFC7-444553540000");
		public static readonly Guid Mouse = new Guid("6F1D2B60-D5A0-11CF-BFC7-444553540000");
	}

	public class KeyboardState
	{
		private HashSet<int> down;

		internal KeyboardState(HashSet<int> down)
		{
			this.down = down;
		}

		public bool this[Key key]
		{
			get
			{
				return down.Contains((int)key);
			}
		}
	}

	public class MouseState
	{
		private int z;
		private byte[] buttons;

		internal MouseState(int z, MouseButtons pressed)
		{
			this.z = z;
			buttons = new byte[] { Pressed(pressed, MouseButtons.Left), Pressed(pressed, MouseButtons.Right), Pressed(pressed, MouseButtons.Middle) };
		}

		private static byte Pressed(MouseButtons pressed, MouseButtons button)
		{
			return (byte)((pressed & button) != 0 ? 0x80 : 0);
		}

		// Wheel movement since the last read, 120 a notch.
		public int Z
		{
			get
			{
				return z;
			}
		}

		public byte[] GetMouseButtons()
		{
			return buttons;
		}
	}

	public class Device
	{
		private Form window;
		private HashSet<int> down = new HashSet<int>();
		private int wheel;

		public Device(Guid deviceGuid)
		{
		}

		public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
		{
			window = parent.FindForm();
			// Keys held when the window loses focus are let go, as their release goes elsewhere.
			window.Deactivate += delegate { down.Clear(); };
			Application.AddMessageFilter(new WindowInput(this));
		}

		public void Acquire()
		{
		}

		public KeyboardState GetCurrentKeyboardState()
		{
			return new KeyboardState(new HashSet<int>(down));
		}

		public MouseState CurrentMouseState
		{
			get
			{
				MouseState state = new MouseState(wheel, Control.MouseButtons);
				wheel = 0;
				return state;
			}
		}

		// Sees the messages before the control with focus does, so dialog keys such as the
		// arrows, which move focus between buttons, are read too.
		private class WindowInput : IMessageFilter
		{
			private const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_SYSKEYDOWN = 0x104, WM_SYSKEYUP = 0x105, WM_MOUSEWHEEL = 0x20A;
			private Device device;

			public WindowInput(Device device)
			{
				this.device = device;
			}

			public bool PreFilterMessage(ref Message m)
			{
				// No control has focus once a dialog closes where no window manager hands focus
				// back; keys then come with no window, and they are the window's too.
				Control target = Control.FromHandle(m.HWnd);
				if (m.HWnd != IntPtr.Zero && (target == null || target.FindForm() != device.window))
				{
					return false;
				}
				int key = (int)m.WParam & 0xFFFF;
				if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN)
				{
					device.down.Add(key);
				}
				else if (m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP)
				{
					device.down.Remove(key);
				}
				else if (m.Msg == WM_MOUSEWHEEL)
				{
					device.wheel += (short)((long)m.WParam >> 16);
				}
				return false;
			}
		}
	}

	public class InputException : DirectXException
	{
		public InputException(string message) : base(message)
		{
		}
	}

	public class InputLostException : InputException
	{
		public InputLostException(string message) : base(message)
		{
		}
	}
}
