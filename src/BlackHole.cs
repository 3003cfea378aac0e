/*
 * Defines a fixed map object with heavy mass, a low speed modifier, its own type tag and texture,
 * drawn as opaque black on the map.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Relativity
{
	public class BlackHole : Object
	{
		public BlackHole()
		{
			speedModifier = 0.05f;
			Mass = 200.0f;
			Type = Object.ObjectType_BlackHole;

			TextureName = "BlackHole";

			IsFixed = true;
		}

		public override Color GetMapColor()
		{
			// All colour channels are zero and alpha is 255, giving solid black.
			return new Color(
				(byte)0, 
				(byte)0,
				(byte)0, 
				(byte)255 );
		}
	}
}
