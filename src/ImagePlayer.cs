/*
 * Plays a full-screen slideshow listed in content/<directory>/picinfo.txt, fading each picture in
 * and out over a fade time worked out from its display time. Render both draws and advances: it
 * counts the timer down and calls NextStage when it passes zero. After the last picture, NextStage
 * sends ButtonClicked(5) to the messenger. A picture whose file name starts with an underscore
 * fades in over an opaque copy of the previous picture. The constructor loads at once, so the
 * description file must exist.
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
	/// <summary>
	/// An image player to be used when a thing is set to 'normal' mode in
	/// order to give people an idea what it does.
	/// </summary>
	public class ImagePlayer : Popup
	{
		/// <summary>
		/// The messenger to send feedback to.
		/// </summary>
		protected Messenger messageTo;

		/// <summary>
		/// The image directory.
		/// </summary>
		protected string imageDirectory;
		/// <summary>
		/// The images.
		/// </summary>
		protected Texture2D[] images;
		/// <summary>
		/// Whether or not to fade over the top of the last image.
		/// </summary>
		protected bool[] fadeOverTop;
		/// <summary>
		/// The times each image should display for.
		/// </summary>
		protected float[] imagesTimes;
		/// <summary>
		/// The stage we're up to.
		/// </summary>
		private int stage;
		/// <summary>
		/// The timer for the current image.
		/// </summary>
		public float timer;

		/// <summary>
		/// The maximum time to fade for.
		/// </summary>
		public float MaxFadeTime;

		/// <summary>
		/// The number of images.
		/// </summary>
		private int numImages;
		/// <summary>
		/// The fade time of the current image.
		/// </summary>
		private float fadeTime;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="directory">Directory.</param>
		/// <param name="to">Messenger to.</param>
		public ImagePlayer(string directory, Messenger to)
		{
			messageTo = to;
			imageDirectory = directory;
			stage = 0;
			numImages = 0;
			// Placeholder only; LoadData overwrites timer and fadeTime.
			timer = -1.0f;
			fadeTime = 1.0f;
			MaxFadeTime = 2.0f;
			LoadData(directory);
		}

		/// <summary>
		/// Moves on to the next stage.
		/// </summary>
		public void NextStage()
		{
			stage++;
			if(stage >= numImages)
			{
				// We're done.
				messageTo.ButtonClicked(5, this);
				return;
			}
			timer = imagesTimes[stage];
			// Fade is a quarter of the display time, capped at MaxFadeTime: 6 s gives 1.5, 12 s
			// gives 3, which is capped to 2.
			fadeTime = timer / 4.0f;
			// Fade for no longer than the maximum fade time.
			if(fadeTime > MaxFadeTime)
			{
				fadeTime = MaxFadeTime;
			}
		}

		/// <summary>
		/// Draw the image player instead for rendering.
		/// </summary>
		/// <param name="spriteBatch">Sprite batch.</param>
		/// <param name="gameTime">Game time.</param>
		public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
		{
			base.Render(spriteBatch, gameTime);
			// Once finished, only the base popup draws and the timer stops.
			if(stage >= numImages)
			{
				return;
			}
			// Full screen image
			Rectangle rectangle = new Rectangle(0, 0, RelativityGame.SCREEN_X,
			                                    RelativityGame.SCREEN_Y);
			// First, work out the blend of the images.
			bool fadeTop = false;
			// The timer counts down from imagesTimes[stage] to 0, so a large timer means the image
			// just started. With 8 s and a fade of 2, timer 7.5 gives blend 0.25 while fading in,
			// and timer 1 gives 0.5 while fading out.
			float blend = 1.0f;
			// Do we have to fade over information panels?
			bool fadeOverDetails = (stage < numImages - 1 && 
			                        fadeOverTop[stage + 1]);
			// if so, slow it down.
			float fadeInWindow = fadeTime;
			if(fadeOverDetails)
			{
				// The window is doubled, but blend is divided by fadeTime and clamped, so it
				// reaches 1 after fadeTime. fadeTop stays set across the whole wider window.
				fadeInWindow *= 2.0f;
			}
			// Don't fade out if the NEXT one is supposed to fade over.
			if(timer < fadeTime && !fadeOverDetails)
			{
				// Fade up to this one.
				blend = timer / fadeTime;
				if(blend < 0)
				{
					blend = 0;
				}
			}
			else if(timer > imagesTimes[stage] - fadeInWindow)
			{
				// Fade down over the next one.
				blend = (imagesTimes[stage] - timer) / fadeTime;
				if(blend < 0)
				{
					blend = 0;
				}
				if(blend > 1)
				{
					blend = 1;
				}
				// Draw over the previous one if this should.
				if(stage > 0 && fadeOverTop[stage])
				{
					fadeTop = true;
				}
			}

			// Draw the previous one if we need to.
			if(fadeTop)
			{
				Color color2 = new Color((byte)255, (byte)255, (byte)255, 
				                         (byte)255);
				spriteBatch.Draw(images[stage - 1], rectangle, color2);
			}

			// Draw this image.
			byte alpha = (byte)(blend * 255);
			Color color = new Color((byte)255, (byte)255, (byte)255, alpha);
			spriteBatch.Draw(images[stage], rectangle, color);
			// Advancing happens inside Render, so the slideshow moves only while it is drawn.
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
			timer -= elapsed;
			if(timer < 0.0f)
			{
				NextStage();
			}
			RenderButtons(spriteBatch, gameTime);
		}

		/// <summary>
		/// Loads the image, and transition times, from content/directory.
		/// </summary>
		/// <param name="directory">Directory.</param>
		public void LoadData(string directory)
		{
			// Figure out the file names to load.
			string infoPath = "content/" + directory + "/picinfo.txt";

			using (System.IO.StreamReader file = 
			       new System.IO.StreamReader(infoPath))
			{
				string line = file.ReadLine();
				// The first line is the number of images.
				numImages = Convert.ToInt32(line);

				images = new Texture2D[numImages];
				imagesTimes = new float[numImages];
				fadeOverTop = new bool[numImages];

				// The remaining lines are the names of the images to load and
				// the transition times.
				for (int i = 0; i < numImages; i++ )
				{
					line = file.ReadLine();
					string imageLoc = directory + "/" + line;
					images[i] = RelativityGame.ContentManager.Load<Texture2D>
						(imageLoc);
					// The underscore stays in the name used for loading; it only marks
					// fadeOverTop.
					if(line[0] == '_')
					{
						fadeOverTop[i] = true;
					}
					else
					{
						fadeOverTop[i] = false;
					}
					line = file.ReadLine();
					// Invariant culture makes "2.5" parse the same in any locale.
					imagesTimes[i] = 
						(float)Convert.ToDouble(line, 
						                        System.Globalization.
						                        CultureInfo.
						                        InvariantCulture);
				}
			}
			// Initialise the timer.
			stage = 0;
			// Needs at least one image. The first fade is a third of its time capped at 2 s,
			// whereas NextStage uses a quarter capped at MaxFadeTime.
			timer = imagesTimes[0];
			fadeTime = timer / 3.0f;
			// Fade for a maximum of two seconds.
			if(fadeTime > 2.0f)
			{
				fadeTime = 2.0f;
			}
		}

	}
}
