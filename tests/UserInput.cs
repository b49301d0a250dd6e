using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace LevelEditor.Tests
{
	/// <summary>
	/// Presses keys and mouse buttons on the X display that the editor runs on, through the
	/// XTEST extension, as a user's keyboard and mouse would.
	/// </summary>
	internal static class UserInput
	{
		private static readonly IntPtr display = XOpenDisplay(IntPtr.Zero);
		private const int PointerRoot = 1, RevertToPointerRoot = 1;

		public static void KeyDown(string keysym)
		{
			// There is no window manager: the keyboard goes to the window under the pointer, as
			// with focus following the mouse, even after a dialog that held it has gone.
			XSetInputFocus(display, (IntPtr)PointerRoot, RevertToPointerRoot, IntPtr.Zero);
			XTestFakeKeyEvent(display, XKeysymToKeycode(display, XStringToKeysym(keysym)), true, 0);
			XFlush(display);
		}

		public static void KeyUp(string keysym)
		{
			XTestFakeKeyEvent(display, XKeysymToKeycode(display, XStringToKeysym(keysym)), false, 0);
			XFlush(display);
		}

		public static void MoveTo(Point screen)
		{
			XTestFakeMotionEvent(display, -1, screen.X, screen.Y, 0);
			XFlush(display);
		}

		// Button 1 is the left, 3 the right, 4 and 5 the wheel up and down.
		public static void Button(uint button, bool down)
		{
			XTestFakeButtonEvent(display, button, down, 0);
			XFlush(display);
		}

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11.so.6")]
		private static extern IntPtr XStringToKeysym(string name);

		[DllImport("libX11.so.6")]
		private static extern uint XKeysymToKeycode(IntPtr display, IntPtr keysym);

		[DllImport("libX11.so.6")]
		private static extern int XFlush(IntPtr display);

		[DllImport("libX11.so.6")]
		private static extern int XSetInputFocus(IntPtr display, IntPtr focus, int revertTo, IntPtr time);

		[DllImport("libXtst.so.6")]
		private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, ulong delay);

		[DllImport("libXtst.so.6")]
		private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);

		[DllImport("libXtst.so.6")]
		private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
	}
}
