/*
 * Runs the start-up screen in three phases, driven by fadeLevel and fadeOutLevel. RunLogo sets
 * fadeLevel to 10000, and while it stays above 100 only the image player is updated and drawn.
 * Button 5 resets fadeLevel to 0, which fades the press-start image in over about a second. Start
 * on any connected pad records that controller and sets fadeOutLevel to 1. The image then fades
 * out over about a second, after which the game switches to the front end and selects a storage
 * device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

using Relativity;

namespace Relativity
{
    public class PressStartScreen : Relativity.Screen
    {
        /// <summary>
        /// Created by RunLogo; Update and Draw use it whenever fadeLevel is above 100.
        /// </summary>
        ImagePlayer imagePlayer;
        public float fadeLevel;
        /// <summary>
        /// 1000 means no fade-out yet. Any value of 10 or more leaves input polling on, and values
        /// between 0 and 10 count down as seconds.
        /// </summary>
        public float fadeOutLevel;
        public float backgroundfadeLevel;


        public PressStartScreen(Microsoft.Xna.Framework.Game game) : base(game) { fadeLevel = 0.0f; fadeOutLevel = 1000.0f;backgroundfadeLevel=0.0f;}

        public void LoadContent()
        {}

        private void UpdateUserInput(GameTime gameTime,Microsoft.Xna.Framework.Game game)
        {
            // Every connected pad is checked, so if several press Start in the same frame, the
            // highest-numbered one ends up as ControllerIdx.
            for(PlayerIndex controller = PlayerIndex.One; controller <= PlayerIndex.Four; controller++)
            {
            if(XInputHelper.GamePads[controller].IsConnected()==false) continue;
            if(XInputHelper.GamePads[controller].StartPressed)
            {
                RelativityGame.ControllerIdx = controller;
                fadeOutLevel = 1.0f;
                backgroundfadeLevel=1.0f;
                
            }
            }
        }

        /// <summary>
        /// Dropping fadeLevel to 0 ends the logo phase; the next Update begins the press-start
        /// fade-in.
        /// </summary>
        public override void ButtonClicked(int button, Messenger clicker)
        {
            switch (button)
            {
                case 5:
                    fadeLevel = 0.0f;
                    break;
            }
        }

        public void RunLogo(bool showCompletePics)
        {
            // In DEV_SETUP the logo is skipped and the screen starts directly at the press-start
            // fade-in.
            if(RelativityGame.DEV_SETUP)
            {
                fadeLevel = 0.0f;  //fake out
                return;
            }
            if (showCompletePics)
            {
                imagePlayer = new ImagePlayer("FrontMenu/CompletePics", this);
                RelativityGame.SoundManager.ChangeVolume(0.2f);
                RelativityGame.SoundManager.PlayIntro(36);
            }
            else
            {
                imagePlayer = new ImagePlayer("FrontMenu/LogoPics", this);
            }
            
            // Any value above 100 keeps Update and Draw in the logo phase until ButtonClicked(5)
            // resets it.
            fadeLevel = 10000.0f;
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool Update(GameTime gameTime, Microsoft.Xna.Framework.Game game)
        {
            if (fadeLevel > 100.0f)
            {
                imagePlayer.Update();
                return false;
            }

            float elapsed = (float)(gameTime.ElapsedGameTime.TotalSeconds);

            // Adds elapsed seconds until fadeLevel reaches 1, for example about 60 frames at 60
            // fps.
            if (fadeLevel < 1.0f) 
            {
                fadeLevel += elapsed;
            }  
            if(fadeOutLevel <= 0.0f)
            {

              RelativityGame.TheGame.GotoFrontEnd();
              RelativityGame.FrontScreen.backgroundfadeLevel=1.0f;
              RelativityGame.FrontScreen.bFromStart = true;
              RelativityGame.TheGame.SelectDevice();
              return false;
            }
            // Once fading out, input is no longer polled, so a second Start press cannot restart
            // the fade.
            if(fadeOutLevel < 10.0f && fadeOutLevel > 0.0f)
            {
                fadeOutLevel -=elapsed;
            }
            else
            {
                XInputHelper.Update(game); 
                UpdateUserInput(gameTime,game);
            }

            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            byte alpha = 255;
            // Alpha follows fadeLevel during fade-in; for example, 0.5 s gives 127.
            if (fadeLevel < 1.0f)
            {
                alpha = (byte)((fadeLevel / 1.0f) * 255.0f);
            }

            // The fade-out alpha overrides the fade-in alpha. fadeOutLevel 0.25 gives 63 as it
            // counts down toward the front end.
            if (fadeOutLevel < 10.0f)
            {
                alpha = (byte)((MathHelper.Max(fadeOutLevel, 0.0f) / 1.0f) * 255.0f);
            }

            batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied); 

            if(backgroundfadeLevel > 0.0f)
            {
                // backgroundfadeLevel is only ever set to 0 or 1 here, so the front-end background
                // is either hidden or fully opaque behind the fading image.
                byte level = (byte)(backgroundfadeLevel * 255.0f); 
                Rectangle r2 = new Rectangle(0,0,RelativityGame.SCREEN_X,RelativityGame.SCREEN_Y); 
                batch.Draw(RelativityGame.FrontEndBackground,r2,new Color((byte)255,(byte)255,(byte)255,level));   
            }

            if (fadeLevel > 100.0f)
            {
                imagePlayer.Render(batch, gameTime);
                batch.End();
                return;
            }
            
            Rectangle r = new Rectangle(0, 0, RelativityGame.SCREEN_X, RelativityGame.SCREEN_Y);
            batch.Draw(RelativityGame.PressStart, r, new Color((byte)255, (byte)255, (byte)255, alpha));
            batch.End();
        }
    }
}
