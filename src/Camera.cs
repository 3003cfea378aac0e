/*
 * Holds camera state as plain get/set properties: a position and look-at point with starting
 * values, plus projection and view matrices that stay all-zero default Matrix values until a
 * caller assigns them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
	public class Camera
	{
		/// <summary>
		/// The starting position sits 60 units up and 120 back along Z, aimed at the origin.
		/// </summary>
		Vector3 cameraPosition = new Vector3( 0.0f, 60.0f, 120.0f );
		public Vector3 CameraPosition
		{
			get { return cameraPosition; }
			set { cameraPosition = value; }
		}

		Vector3 cameraLookAt = new Vector3( 0.0f, 0.0f, 0.0f );
		public Vector3 CameraLookAt
		{
			get { return cameraLookAt; }
			set { cameraLookAt = value; }
		}

		Matrix cameraProjectionMatrix;
		public Matrix CameraProjectionMatrix
		{
			get { return cameraProjectionMatrix; }
			set { cameraProjectionMatrix = value; }
		}

		Matrix cameraViewMatrix;
		public Matrix CameraViewMatrix
		{
			get { return cameraViewMatrix; }
			set { cameraViewMatrix = value; }
		}
	}
}
