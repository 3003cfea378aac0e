/*
 * A button of a popup, kept in the popup's linked list through Next. Type is the input code that
 * presses it (0 A, 1 left stick, 2 right stick, 3 B, 4 Start, 5 Y); TYPE_CUSTOM (6) is a picture
 * that is never pressed. Timer is the delay before the button shows and takes a press; it counts
 * down while the button is drawn. Position is in screen pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class Button
    {
        public const int TYPE_CUSTOM = 6;

        // Size of the default A picture, drawn for A buttons that have no Image of their own.
        const int DEFAULT_SIZE = 50;

        protected Popup owner;

        public int Type { get; set; }
        public Vector2 Position { get; set; }
        public Texture2D Image { get; set; }
        public float Timer { get; set; }
        public Messenger MessageTo { get; set; }
        public Button Next { get; set; }


        public Button(Popup owner)
        {
            this.owner = owner;
        }


        public void Clicked()
        {
            if (Timer <= 0.0f && MessageTo != null)
            {
                MessageTo.ButtonClicked(Type, owner);
            }
        }


        public void Render(SpriteBatch spriteBatch, Popup owner, GameTime gameTime)
        {
            Timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (Timer > 0.0f)
            {
                return;
            }

            if (Image != null)
            {
                spriteBatch.Draw(Image, Position, Color.White);
            }
            else if (Type == (int)XInputHelper.ButtonID.A_Button)
            {
                Rectangle rect = new Rectangle((int)Position.X, (int)Position.Y, DEFAULT_SIZE, DEFAULT_SIZE);
                spriteBatch.Draw(RelativityGame.AButtonS, rect, Color.White);
            }
        }
    }
}
