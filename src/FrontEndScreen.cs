/*
 * Runs the front-end menu: an optional logo sequence, a fade-in, stick navigation over ten options
 * that skips those ShouldUseOpt rejects, and a one-second fade-out before the chosen action is
 * dispatched. Update drives the timers and input, Draw reads the same fade fields to set alpha,
 * and DoSelection acts only once fadeOutLevel has run out. A fadeLevel above 100 marks the logo
 * phase, and a fadeOutLevel of 10 or more marks the idle menu where input is read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Relativity
{
    public class FrontEndScreen : Screen
    {
        /// <summary>
        /// Option indices 0 to 9 are shared by the texture arrays, DoSelection, ShouldUseOpt and
        /// the A-press switch, so their order must match in all four.
        /// </summary>
        public const int NUM_SELECTIONS = 10;

        private ImagePlayer imagePlayer;

        private float swapTimer;

        private Texture2D[] unselectedTextures = new Texture2D[NUM_SELECTIONS];

        private Texture2D[] selectedTextures = new Texture2D[NUM_SELECTIONS];

        /// <summary>
        /// Counts up from 0 to 1 during the fade-in; values above 100 mean the logo is playing.
        /// </summary>
        public float fadeLevel;

        /// <summary>
        /// Stays at 1000 while the menu is idle; an A press sets it to 1 and Update counts it down
        /// to 0.
        /// </summary>
        public float fadeOutLevel;

        /// <summary>
        /// Opacity of the full-screen backdrop drawn beneath the menu.
        /// </summary>
        public float backgroundfadeLevel;

        private int currentSelected;

        public bool bLoaded;

        public bool bFromStart;

        public FrontEndScreen(Game game) : base(game)
        {
            this.currentSelected = 0;
            this.swapTimer = 0f;
            this.bLoaded = false;
            this.fadeLevel = 0f;
            this.fadeOutLevel = 1000f;
            this.backgroundfadeLevel = 0f;
            this.bFromStart = false;
        }

        /// <summary>
        /// Textures are loaded in unselected and selected pairs indexed by option; Draw does
        /// nothing until bLoaded is set at the end.
        /// </summary>
        public void LoadContent()
        {
            this.unselectedTextures[0] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/PreviewUnSel");
            this.selectedTextures[0] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/PreviewSel");
            this.unselectedTextures[1] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/IntroductionUnSel");
            this.selectedTextures[1] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/IntroductionSel");
            this.unselectedTextures[2] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/TutorialUnSel");
            this.selectedTextures[2] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/TutorialSel");
            this.unselectedTextures[3] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/NewCampaignUnSel");
            this.selectedTextures[3] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/NewCampaignSel");
            this.unselectedTextures[4] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/LoadGameUnSel");
            this.selectedTextures[4] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/LoadGameSel");
            this.unselectedTextures[5] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/SingleMatchUnSel");
            this.selectedTextures[5] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/SingleMatchSel");
            this.unselectedTextures[6] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/HelpUnSel");
            this.selectedTextures[6] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/HelpSel");
            this.unselectedTextures[7] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/OptionsUnSel");
            this.selectedTextures[7] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/OptionsSel");
            this.unselectedTextures[8] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/BuyUnSel");
            this.selectedTextures[8] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/BuySel");
            this.unselectedTextures[9] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/ExitUnSel");
            this.selectedTextures[9] = RelativityGame.ContentManager.Load<Texture2D>("FrontMenu/ExitSel");
            this.bLoaded = true;
        }

        private void DoSelection()
        {
            switch (this.currentSelected)
            {
                case 0:
                    RelativityGame.TheGame.StartPreview();
                    break;
                case 1:
                    RelativityGame.TheGame.StartIntroduction();
                    break;
                case 2:
                    RelativityGame.TheGame.StartTutorial();
                    break;
                case 3:
                    RelativityGame.TheGame.StartCampaign();
                    break;
                case 4:
                    RelativityGame.TheGame.LoadGame();
                    break;
                case 5:
                    RelativityGame.TheGame.PlayMatch();
                    break;
                case 6:
                    RelativityGame.TheGame.RunHelp();
                    break;
                case 7:
                    RelativityGame.TheGame.GotoOptions();
                    break;
                case 8:
                    RelativityGame.TheGame.Purchase();
                    break;
                case 9:
                    // This only raises the flag; the A-press handler has already raised it as
                    // well.
                    RelativityGame.RequestExit = true;
                    break;
            }
        }

        /// <summary>
        /// Trial mode hides options 4 and 5; the full version hides 0 and 8, except that
        /// SINGLEMATCH_FORCE keeps 5 shown and skips every later check. Option 4 also needs save
        /// and load support, and option 5 needs Options[4] of at least 4. Indices outside 0 to 9
        /// fall through to true, which the navigation loops rely on to stop before they wrap.
        /// </summary>
        public bool ShouldUseOpt(int i)
        {
            if (Guide.IsTrialMode)
            {
                if ((i == 4) || (i == 5))
                {
                    return false;
                }
            }
            else
            {
                if (RelativityGame.SINGLEMATCH_FORCE && (i == 5))
                {
                    return true;
                }

                if ((i == 0) || (i == 8))
                {
                    return false;
                }
            }
            if (!PlayerIndexExtensions.CanSaveOrLoadGame())
            {
                if (i == 4)
                {
                    return false;
                }
            }
            if (RelativityGame.Options[4] < 4)
            {
                if (i == 5)
                {
                    return false;
                }
            }
            return true;
        }

        private void UpdateUserInput(GameTime gameTime, Game game)
        {
            if (XInputHelper.GamePads[RelativityGame.ControllerIdx].IsConnected())
            {
                if (XInputHelper.GamePads[RelativityGame.ControllerIdx].APressed)
                {
                    // Setting fadeOutLevel to 1 starts the fade-out, and Update calls DoSelection
                    // once it reaches 0. Options 4 to 8 also make the backdrop opaque, so it stays
                    // visible behind the fading menu.
                    this.fadeOutLevel = 1f;
                    this.bFromStart = false;
                    switch (currentSelected)
                    {
                        case 0:
                            this.backgroundfadeLevel = 0f;
                            break;
                        case 1:
                            this.backgroundfadeLevel = 0f;
                            break;
                        case 2:
                            this.backgroundfadeLevel = 0f;
                            break;
                        case 3:
                            this.backgroundfadeLevel = 0f;
                            break;
                        case 4:
                            this.backgroundfadeLevel = 1f;
                            break;
                        case 5:
                            this.backgroundfadeLevel = 1f;
                            break;
                        case 6:
                            this.backgroundfadeLevel = 1f;
                            break;
                        case 7:
                            this.backgroundfadeLevel = 1f;
                            break;
                        case 8:
                            this.backgroundfadeLevel = 1f;
                            break;
                        case 9:
                            RelativityGame.RequestExit = true;
                            break;
                    }
                }
                if (XInputHelper.GamePads[RelativityGame.ControllerIdx].BPressed)
                {
                    // B leaves the menu by re-entering the front end with the logo flag set.
                    RelativityGame.TheGame.bRunLogo = true;
                    this.bFromStart = false;
                    RelativityGame.TheGame.GotoFrontEnd();
                }
                float stickY = XInputHelper.GamePads[RelativityGame.ControllerIdx].ThumbStickLeftY;
                // swapTimer gives a 0.25 s repeat delay; it counts down only while positive, and
                // the stick is read only after it has run out.
                if (this.swapTimer <= 0f)
                {
                    if (stickY < -0.5f)
                    {
                        // Moving down skips hidden entries, wraps past 9 to 0 and skips again.
                        // E.g. in the full version from 9: 10 passes the check, wraps to 0, which
                        // is hidden, so the selection lands on 1.
                        this.currentSelected++;
                        while (!ShouldUseOpt(currentSelected))
                        {
                            this.currentSelected++;
                        }
                        if (this.currentSelected >= NUM_SELECTIONS)
                        {
                            this.currentSelected = 0;
                        }
                        while (!ShouldUseOpt(currentSelected))
                        {
                            this.currentSelected++;
                        }
                        this.swapTimer = 0.25f;
                        return;
                    }
                    if (stickY > 0.5f)
                    {
                        // Moving up mirrors this: from 1 in the full version, 0 is hidden, -1
                        // passes the check and wraps to 9.
                        this.currentSelected--;
                        while (!ShouldUseOpt(currentSelected))
                        {
                            this.currentSelected--;
                        }
                        if (this.currentSelected < 0)
                        {
                            this.currentSelected = 9;
                        }
                        while (!ShouldUseOpt(currentSelected))
                        {
                            this.currentSelected--;
                        }
                        this.swapTimer = 0.25f;
                        return;
                    }
                }
                else
                {
                    float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    this.swapTimer -= elapsed;
                }
            }
        }

        /// <summary>
        /// Button 5 ends the logo phase by dropping fadeLevel to 0, which starts the menu fade-in.
        /// </summary>
        public override void ButtonClicked(int button, Messenger clicker)
        {
            switch (button)
            {
                case 5:
                    this.fadeLevel = 0f;
                    break;
            }
        }

        /// <summary>
        /// In dev setups the logo is skipped and the fade-in starts at once; otherwise an
        /// ImagePlayer is created with this screen, and fadeLevel is pushed high enough that Update
        /// and Draw take the logo branch.
        /// </summary>
        public void RunLogo()
        {
            if (RelativityGame.DEV_SETUP)
            {
                this.fadeLevel = 0f;
                return;
            }

            this.imagePlayer = new ImagePlayer("FrontMenu/LogoPics", this);
            this.fadeLevel = 10000f;
        }

        public override void Init()
        {
            base.Init();
        }

        public override bool Update(GameTime gameTime, Game game)
        {
            // During the logo only the image player advances, and no input is read.
            if (this.fadeLevel > 100f)
            {
                this.imagePlayer.Update();
                return false;
            }
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The fade-in lasts about one second of game time.
            if (this.fadeLevel < 1f)
            {
                this.fadeLevel += elapsed;
            }
            // Once the fade-out has run out, DoSelection runs on this and on every later Update
            // while the value stays at or below 0.
            if (this.fadeOutLevel <= 0f)
            {
                DoSelection();
                return false;
            }
            // Input is read only while no fade-out is running, meaning fadeOutLevel is 10 or more.
            if (this.fadeOutLevel < 10f && this.fadeOutLevel > 0f)
            {
                this.fadeOutLevel -= elapsed;
            }
            else
            {
                XInputHelper.Update(game);
                UpdateUserInput(gameTime, game);
            }
            return false;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!this.bLoaded)
            {
                return;
            }
            // Alpha is fadeLevel × 255 during the fade-in and is overridden during the fade-out,
            // clamped at 0; e.g. a fadeOutLevel of 0.5 gives 127.
            byte alpha = 255;
            if (this.fadeLevel < 1f)
            {
                alpha = (byte)(this.fadeLevel / 1f * 255f);
            }
            if (this.fadeOutLevel < 10f)
            {
                alpha = (byte)(MathHelper.Max(this.fadeOutLevel, 0f) / 1f * 255f);
            }
            // NonPremultiplied blending lets the alpha in each tint colour fade the textures.
            this.batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            // The backdrop is drawn first so the fading menu lies over it; bFromStart picks the
            // full background instead of the blank one.
            if (this.backgroundfadeLevel > 0f)
            {
                byte backgroundAlpha = (byte)(this.backgroundfadeLevel * 255f);
                Microsoft.Xna.Framework.Rectangle bgRect = new Microsoft.Xna.Framework.Rectangle(0, 0, RelativityGame.SCREEN_X, RelativityGame.SCREEN_Y);
                if (this.bFromStart)
                {
                    this.batch.Draw(RelativityGame.FrontEndBackground, bgRect, new Color((byte)255, (byte)255, (byte)255, backgroundAlpha));
                }
                else
                {
                    this.batch.Draw(RelativityGame.FrontEndBlank, bgRect, new Color((byte)255, (byte)255, (byte)255, backgroundAlpha));
                }
            }
            if (this.fadeLevel > 100f)
            {
                this.imagePlayer.Render(this.batch, gameTime);
                this.batch.End();
            }
            else
            {
                Microsoft.Xna.Framework.Rectangle rectangle = new Microsoft.Xna.Framework.Rectangle(0, 0, RelativityGame.SCREEN_X, RelativityGame.SCREEN_Y);
                this.batch.Draw(RelativityGame.FrontEndBackground, rectangle, new Color((byte)255, (byte)255, (byte)255, alpha));
                // Each option is 455 × 65 pixels, with its right edge at x = 1165 (left edge 710),
                // starting at y = 225. Options step down 50 pixels, so each overlaps the previous
                // one by 15, and hidden options take no space.
                int height = 65;
                int width = height * 7;
                int left = 1165 - width;
                int top = 225;
                Microsoft.Xna.Framework.Rectangle optionRect = new Microsoft.Xna.Framework.Rectangle(left, top, width, height);
                for (int i = 0; i < NUM_SELECTIONS; i++)
                {
                    bool shouldUseOpt = ShouldUseOpt(i);
                    if (shouldUseOpt)
                    {
                        if (this.currentSelected == i)
                        {
                            this.batch.Draw(this.selectedTextures[i], optionRect, new Color((byte)255, (byte)255, (byte)255, alpha));
                        }
                        else
                        {
                            this.batch.Draw(this.unselectedTextures[i], optionRect, new Color((byte)255, (byte)255, (byte)255, alpha));
                        }
                        optionRect.Y += height - 15;
                    }
                    else if (this.currentSelected == i)
                    {
                        // If the selection sits on a hidden option, Draw moves it forward by one;
                        // e.g. in the full version the initial selection 0 becomes 1 on the first
                        // frame.
                        this.currentSelected++;
                    }
                }
                this.batch.End();
            }
        }
    }
}
