/*
 * Base for menu popups, which form a chain through NextPopup and PreviousPopup and each own a
 * singly linked list of buttons. Render, Update, button presses and thumbstick moves all pass down
 * the chain, so a popup sees input before the popups after it, and subclasses that draw themselves
 * before calling base.Render end up under them. A press goes to the first button in list order
 * whose Type matches the input code, so adding order sets priority.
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
    public class Popup : Messenger
    {
        protected Rectangle rectangle;
        protected Popup nextPopup;
        protected Popup previousPopup;
        protected Button buttonList;

        public Popup NextPopup
        {
            get { return nextPopup; }
            set { nextPopup = value; }
        }


        public Popup PreviousPopup
        {
            get { return previousPopup; }
            set { previousPopup = value; }
        }


        public Button ButtonList
        {
            get { return buttonList; }
            set { buttonList = value; }
        }


        public Rectangle Rectangle
        {
            get { return rectangle; }
            set { rectangle = value; }
        }


        public Popup()
        {
            nextPopup = null;
            previousPopup = null;
            buttonList = null;
        }


        public void SetHeight(int h)
        {
            rectangle.Height = h;
        }


        public void SetX(int x)
        {
            rectangle.X = x;
        }


        public void SetY(int y)
        {
            rectangle.Y = y;
        }


        public void SetWidth(int w)
        {
            rectangle.Width = w;
        }

                    
        public void RemoveButton(Button but)
        {
            // The head case is handled apart because there is no earlier button to relink;
            // clearing but.Next detaches the removed button from the rest of the list.
            if (buttonList == but)
            {
                buttonList = but.Next;
                but.Next = null;
                return;
            }
            for (Button b = buttonList; b.Next != null; b = b.Next)
            {
                if (b.Next == but)
                {
                    b.Next = but.Next;
                    but.Next = null;
                    return;
                }
            }
        }


        public void RemoveNonImageButtons()
        {
            // next is read before RemoveButton because removal sets b.Next to null, which would
            // end the walk early. Only buttons whose Type is 6 stay.
            for (Button b = buttonList, next; b != null; b = next)
            {
                next = b.Next;
                if (b.Type != Button.TYPE_CUSTOM)
                {
                    RemoveButton(b);
                }
            }
        }


        public void RemoveAllButtons()
        {
            for (Button b = buttonList, next; b != null; b = next)
            {
                next = b.Next;
                RemoveButton(b);
            }
        }


        public void AddButton(Button but)
        {
            if (buttonList == null)
            {
                buttonList = but;
                return;
            }
            Button b;
            // Walks to the tail, so buttons keep the order they were added in.
            for (b = buttonList; b.Next != null; b = b.Next)
            {
            }
            b.Next = but;
        }


        public virtual void SetCentreAndMargin(int xmargin, int ymargin)
        {
            // Sizes are against a fixed 1280 by 720 layout: margins 70 and 45 give a rectangle at
            // (70, 45) that is 1140 wide and 630 high.
            rectangle = new Rectangle(xmargin, ymargin, RelativityGame.SCREEN_X - (2 * xmargin), RelativityGame.SCREEN_Y - (2 * ymargin));
        }


        public void RenderButtons(SpriteBatch spriteBatch, GameTime gameTime)
        {
            for (Button but = buttonList; but != null; but = but.Next)
            {
                but.Render(spriteBatch, this, gameTime);
            }
        }


        public void DrawBorder(SpriteBatch spriteBatch, int width, Rectangle rectangle)
        {
            // Top and bottom strips span the full width; the side strips start below the top and
            // stop above the bottom, so no corner is drawn twice. For width 10 on a box 630 high,
            // each side strip is 610 high.
            Rectangle rect = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, width);
            spriteBatch.Draw(RelativityGame.Background, rect, RelativityGame.BORDER_COLOR);
            rect = new Rectangle(rectangle.X, rectangle.Y + rectangle.Height - width, rectangle.Width, width);
            spriteBatch.Draw(RelativityGame.Background, rect, RelativityGame.BORDER_COLOR);
            rect = new Rectangle(rectangle.X, rectangle.Y + width, width, rectangle.Height - (2 * width));
            spriteBatch.Draw(RelativityGame.Background, rect, RelativityGame.BORDER_COLOR);
            rect = new Rectangle(rectangle.X + rectangle.Width - width, rectangle.Y + width, width, rectangle.Height - (2 * width));
            spriteBatch.Draw(RelativityGame.Background, rect, RelativityGame.BORDER_COLOR);
        }


        public virtual bool PassButtonPress(int button, GameTime gameTime)
        {
            // A matching button consumes the press and false is returned; otherwise the press goes
            // on to the next popup and true is returned whatever that popup did.
            for (Button but = buttonList; but != null; but = but.Next)
            {
                if (but.Type == button)
                {
                    but.Clicked();
                    return false;
                }
            }

            if (nextPopup != null)
            {
                nextPopup.PassButtonPress(button, gameTime);
            }
            return true;
        }


        public virtual bool PassThumbStick(float X, float Y, bool bRight, GameTime gameTime)
        {
            // Deflection below 0.4 is ignored; for example X and Y of 0.3 give about 0.42 and
            // count. The left stick clicks the first button of Type 1, the right stick the first
            // of Type 2.
            float length = (float)Math.Sqrt(X*X + Y*Y);
            if (length > 0.4f)
            {
                int code = 1;
                if (bRight)
                {
                    code = 2;
                }
                for (Button but = buttonList; but != null; but = but.Next)
                {
                    if (but.Type == code)
                    {
                        but.Clicked();
                        return false;
                    }
                }
            }

            if (nextPopup != null)
            {
                // Unlike PassButtonPress, a false from further down the chain is passed back up.
                if (!nextPopup.PassThumbStick(X, Y, bRight, gameTime))
                {
                    return false;
                }
            }
            return true;
        }


        public virtual void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // The base class draws nothing of its own, only the next popup, so subclasses call
            // base.Render after drawing themselves to keep the rest of the chain on top.
            if (nextPopup != null)
            {
                nextPopup.Render(spriteBatch, gameTime);
            }
        }


        public virtual void Update()
        {
            if (nextPopup != null)
            {
                nextPopup.Update();
            }
        }
    }
}
