using System;
using Microsoft.DirectX;

namespace ns_Controls
{
	internal class Camera
	{
		// Declare our private variables.
		private Vector3 eyePos;
		private Vector3 targetPos;
		private Vector3 up;
		private float radius;
		private float azimuth;
		private float latitude;
		
		// Default camera constructor.
		public Camera()
		{
			UpdateSpherical();
			UpdatePoints();
		}

		public Camera(Vector3 eye, Vector3 target, Vector3 up)
		{
			eyePos = eye;
			targetPos = target;
			this.up = up;

			UpdateSpherical();
			UpdatePoints();
		}

		public Vector3 EyePos
		{
			get
			{
				return eyePos;
			}
			set
			{
				eyePos = value;
			}
		}
		
		public Vector3 TargetPos
		{
			get
			{
				return targetPos;
			}
			set
			{
				targetPos = value;
			}
		}

		public Vector3 Up
		{
			get
			{
				return up;
			}
			set
			{
				up = value;
			}
		}
		
		public float Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;
			}
		}

		public float Azimuth
		{
			get
			{
				return azimuth;
			}
			set
			{
				azimuth = value;
			}
		}

		public float Latitude
		{
			get
			{
				return latitude;
			}
			set
			{
				latitude = value;
			}
		}

		public void SetPosition(Vector3 Pos)
		{
			eyePos = Pos;
			UpdateSpherical();
		}

		public void SetTarget(Vector3 Tar)
		{
			targetPos = Tar;
			UpdateSpherical();
		}

		public void Move(Vector3 P)
		{
			// Move takes P.X as sideways, P.Y as forwards and P.Z as up or down, relative to where
			// the camera is looking.
			Vector3 forwards = targetPos - eyePos;
			forwards.Normalize();
			// sideways is not normalized, so its length shrinks as forwards approaches up and
			// movement along it slows.
			Vector3 sideways = Vector3.Cross(forwards, up);
			Vector3 updown = Vector3.Cross(sideways, forwards);

			eyePos += forwards * P.Y + sideways * P.X + updown * P.Z;

			// Refreshing the target keeps the same radius and angles, so the view direction stays
			// the same after moving.
			UpdatePoints();
		}
		
		// Turn calculates our pitch and yaw coordinates based on the change in 
		// mouse coords.  Currently this is used for the Mouse control but another 
		// system needs to be setup to control the pitch/yaw based on a joystick.
		public void Turn(int DX, int DY)
		{
			// Dividing by 100 turns pixel deltas into radians; a 157 pixel move turns about 1.57,
			// roughly a quarter turn.
			float cDX = DX/100.0f;
			float cDY = DY/100.0f;

			Azimuth += cDX;			
			Latitude -= cDY;
			
			UpdatePoints();
		}

		// Calculates the radius, latitude and azimuth of the target as seen 
		// from the eye position.
		public void UpdateSpherical()
		{
			Vector3 v = targetPos - eyePos;
			Radius = v.Length();
			// Z is treated as up; a zero radius, when eye equals target, gives NaN angles.
			Latitude = (float)Math.Asin(v.Z / Radius);
			// The negated X matches the -cos term in UpdatePoints, so converting one way and back
			// gives the same target.
			Azimuth = (float)Math.Atan2(v.Y, -v.X);
		}

		public void UpdatePoints()
		{
			
			targetPos = eyePos + new Vector3(-Radius * (float)Math.Cos(Latitude) * (float)Math.Cos(Azimuth),
											 Radius * (float)Math.Cos(Latitude) * (float)Math.Sin(Azimuth),
											 Radius * (float)Math.Sin(Latitude));
		}
	}
}
