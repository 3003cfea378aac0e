/*
 * Abstract base for game screens: it keeps the Game and a SpriteBatch for its graphics device, and
 * offers do-nothing virtual hooks for init, loading, drawing and updating that subclasses replace.
 * When game is null no batch is created, so Batch stays null.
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
    public abstract class Screen : Messenger
    {
        protected Game game;
        protected SpriteBatch batch;

        public SpriteBatch Batch
        {
            get { return batch; }
        }


        public Screen(Game game)
        {

            this.game = game;
            if (game != null)
            {
                IGraphicsDeviceService graphics = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
                batch = new SpriteBatch(graphics.GraphicsDevice);
            }
        }

        public virtual void Init()
        {
        }


        public virtual void LoadRelativityContent()
        {
        }

        //draws a single popup using an saved spritebatch
        public void RenderOnePopup(Popup pop, GameTime time)
            {
            // Immediate sorting draws each sprite as it is submitted, so one popup can be drawn in
            // the middle of other rendering; rendering the popup also renders every popup chained after it.
            this.batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            pop.Render(batch, time);
            this.batch.End();
            }


        public virtual void Draw(GameTime gameTime)
        {
        }


        public virtual bool Update(GameTime gameTime, Game game)
        {
            return false;
        }
    }
}
