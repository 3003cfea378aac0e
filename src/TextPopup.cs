/*
 * Holds a fixed array of text lines for a bordered popup, and any line can be flagged as a title
 * that uses the larger font and extra spacing. SetNumberOfLines must run first to size the line
 * and flag arrays. Flags are then set through LineFlags, and AddText or AddTextFrom word-wraps a
 * string or a file into the array from a given line onward. AddTextFrom also turns tokens such as
 * (A) into Button icons placed on the wrapped line. Render draws the lines from the top down with
 * the same per-line spacing, then draws the buttons.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Relativity
{
    public class TextPopup : Popup
    {
        /// <summary>
        /// Bit tested in each lineFlags entry. A title line uses FontVedana22 and advances by
        /// LineSpacing + 5, plus 15 more with SelectionSpacing. Other lines use FontVedana18 and
        /// advance by LineSpacing, plus 5 more.
        /// </summary>
        public static int TextLineFlag_Title = 1;

        /// <summary>
        /// Bit values for textPopupFlags, combined with bitwise OR; for example, 3 hides both the
        /// background and the border.
        /// </summary>
        public static int TextPopupFlags_NoBackGround = 1;
        public static int TextPopupFlags_NoBorder = 2;
        public static int TextPopupFlags_SelectionSpacing = 4;

        protected string[] lines;
        protected int[] lineFlags;
        protected int numLines;

        public string[] Lines
        {
            get { return lines; }
        }

        public int[] LineFlags
        {
            get { return lineFlags; }
        }

        public int NumLines
        {
            get { return numLines; }
        }

        protected int textPopupFlags;

        public int TextPopupFlags
        {
            get { return textPopupFlags; }
            set { textPopupFlags = value; }
        }

        /// <summary>
        /// Extra right-hand margin, in pixels, subtracted from the wrap limit on top of the fixed
        /// 40.
        /// </summary>
        protected int gapAtEnd;

        public int GapAtEnd
        {
            get { return gapAtEnd; }
            set { gapAtEnd = value; }
        }
    
        public TextPopup() { numLines = 0; gapAtEnd = 0; }

        /// <summary>
        /// Replaces both arrays, so any text and flags already set are lost. Flags must be set
        /// after this call, since the new flag array starts as all zeros (every line normal).
        /// </summary>
        public void SetNumberOfLines(int no)
        {
            lines = new string[no];
            lineFlags = new int[no];
            numLines =  no;
        }

        /// <summary>
        /// Fills lines[startLine] onward, moving to the next slot whenever the next word would
        /// overflow. Words that don't fit once the last slot is full are silently dropped.
        /// </summary>
        public void AddText(string l,int startLine)
        {
            // Text is drawn at X + 20, so 20 pixels are reserved on each side; a 400-wide popup
            // wraps at 360 minus gapAtEnd.
            int edge = rectangle.Width - 40;

            int idx = startLine;
            lines[idx] = string.Empty;
            SpriteFont sf = RelativityGame.FontVedana18;
            // The font is picked once from the starting line's flag and is kept for every line
            // this call wraps onto.
            if((lineFlags[idx]&TextLineFlag_Title)!=0)
            {
                sf = RelativityGame.FontVedana22;
            }

            string[] words = l.Split(' ');
            foreach(string word in words)
            {
                Vector2 length = sf.MeasureString(lines[idx]+word);
                // The limit is compared with the length of the measured (width, height) vector, so
                // the line height also counts. If a single word is already over the limit on an
                // empty line, that line stays empty and the word goes to the next one.
                if(length.Length()>edge-gapAtEnd)
                {
                    idx+=1;
                    if(idx>=numLines) return;
                    lines[idx] = string.Empty;
                }
                lines[idx] = lines[idx] + word + ' ';
            }
        }

        /// <summary>
        /// Reads the file line by line into slots from startLine on, and each file line always
        /// begins a new slot. With bWrap set, it also tracks the screen Y of the current slot so
        /// that button icons can be placed on it. The reader is disposed when the method returns
        /// early.
        /// </summary>
        public void AddTextFrom(string fileName, int startLine, int skipLines,bool bWrap)
        {
            int edge = rectangle.Width - 40;

            int idx = startLine;
            string line;
            using(var sr = new StreamReader(fileName))
            {
                int skip;
                // Skipped lines are read and discarded; past the end of the file, ReadLine returns
                // null, which is ignored.
                for(skip = 0; skip < skipLines; skip++)
                {
                    line = sr.ReadLine();
                }


                // Starts two pixels above Render's first line (Y + 20). The loop then adds the
                // height of every slot before startLine, using the same spacing rules as Render.
                int yPos = rectangle.Y + 18;


                for(skip = 0; skip < startLine; skip++)
                {
                    if((lineFlags[skip]&TextLineFlag_Title)!=0)
                    {
                        yPos += RelativityGame.FontVedana22.LineSpacing + 5;
                        if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                        {
                          yPos += 15;
                        }
                    }
                    else
                    {
                        yPos += RelativityGame.FontVedana18.LineSpacing;
                        if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                        {
                            yPos += 5;
                        }
                    }
                }

                // Stops at the end of the file or when all numLines slots are used, whichever
                // comes first.
                while(!sr.EndOfStream && idx < numLines)
                {
                    line = sr.ReadLine();
                    lines[idx] = string.Empty;

                    //make automatic right fragmenting on word boundaries
                    SpriteFont font = RelativityGame.FontVedana18;
                    if((lineFlags[idx]&TextLineFlag_Title)!=0)
                    {
                        font = RelativityGame.FontVedana22;
                    }

                    string[] words = line.Split(' ');
                    foreach(string word in words)
                    {
                      if(bWrap)
                      {  
                        Vector2 length = font.MeasureString(lines[idx]+word);
                        if(length.Length()>edge-gapAtEnd)
                        {
                            // Before moving to the next slot, yPos is advanced by the height of
                            // the slot just finished, so it stays aligned with where Render will
                            // draw that slot.
                            if((lineFlags[idx]&TextLineFlag_Title)!=0)
                            {
                                yPos += RelativityGame.FontVedana22.LineSpacing + 5;
                                if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                                {
                                   yPos += 15;
                                }
                            }
                            else
                            {
                                yPos += RelativityGame.FontVedana18.LineSpacing;
                                if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                                {
                                    yPos += 5;
                                }
                            }

                            idx+=1;
                            if(idx>=numLines) return;
                            lines[idx] = string.Empty;
                        }
                        // Button tokens are matched only as whole space-separated words and only
                        // when wrapping. With bWrap false they stay as plain text.
                        if(word == "(A)" || word=="(B)" || word =="(X)" || word=="(Y)" || word=="(START)")
                        {  
                              // The icon starts at the current end of the text. It uses an X inset
                              // of 13 rather than Render's 20, and yPos is the top of the current
                              // slot.
                              float startX = rectangle.X + 13 + font.MeasureString(lines[idx]).X;
                              Button b = new Button(this);
                              b.Type = Button.TYPE_CUSTOM;
                              if(word=="(A)")
                              {
                                  b.Image = RelativityGame.AButtonS;
                              }
                              else if(word=="(B)")
                              {
                                  b.Image = RelativityGame.BButtonS;
                              }
                              else if(word=="(X)")
                              {
                                  b.Image = RelativityGame.XButtonS;
                              }
                              else if(word=="(Y)")
                              {
                                  b.Image = RelativityGame.YButtonS;
                              }
                              else if(word=="(START)")
                              {
                                  b.Image = RelativityGame.StartButtonS;
                              }
                                    
                              AddButton(b);
                              b.Position = new Vector2(startX,yPos);
                              // Four spaces reserve horizontal room in the text for the icon drawn
                              // over it.
                              lines[idx] = lines[idx] + "    ";
                          }
                          else
                          {
                              lines[idx] = lines[idx] + word + ' ';
                          }
                        }
                        else
                        {
                            // Without wrapping, each word that would overflow is dropped, but
                            // later shorter words on the same line can still be appended.
                            Vector2 length = font.MeasureString(lines[idx]+word);
                            if(length.Length()<edge-gapAtEnd)
                            {
                                lines[idx] = lines[idx] + word + ' ';
                            }
                        }
                    }
                    // Advances yPos by the height of the slot just filled, then moves to a fresh
                    // slot for the next file line.
                    if((lineFlags[idx]&TextLineFlag_Title)!=0)
                    {
                         yPos += RelativityGame.FontVedana22.LineSpacing + 5;
                         if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                         {
                            yPos += 15;
                         }
                    }
                    else
                    {
                        yPos += RelativityGame.FontVedana18.LineSpacing;
                        if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                        {
                            yPos += 5;
                        }
                    }
                    idx+=1;
                }
            }
        }

        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        { 
            // With no lines sized, nothing is drawn at all: no background, border or buttons.
            if(numLines==0) return;

            if((textPopupFlags&TextPopupFlags_NoBackGround)==0)
            {
                spriteBatch.Draw(RelativityGame.Background, rectangle, RelativityGame.POPUP_COLOR);
            }
            if((textPopupFlags&TextPopupFlags_NoBorder)==0)
            {
                DrawBorder(spriteBatch, 10, rectangle);
            }

            int i;
            Vector2 origin = new Vector2(0.0f, 0.0f);
            int yPos = rectangle.Y + 20;
            for (i = 0; i < numLines; i++)
            {
                // A null slot draws no text but still takes its full height, so blank slots keep
                // later lines and button icons in place.
                if(lines[i]==null)   //though it might be an empty line that needs space
                {
                    if((lineFlags[i]&TextLineFlag_Title)!=0)
                    {
                        yPos += RelativityGame.FontVedana22.LineSpacing + 5;
                        if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                        {
                            yPos += 15;
                        }
                    }
                    else
                    {
                        yPos += RelativityGame.FontVedana18.LineSpacing;
                        if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                        {
                            yPos += 5; 
                        }
                    }
                    continue;
                }
                Vector2 location = new Vector2(rectangle.X + 20, yPos);
                if((lineFlags[i]&TextLineFlag_Title)!=0)
                {
                  spriteBatch.DrawString(RelativityGame.FontVedana22, lines[i], location, Color.White, 0, origin, 1.0f, SpriteEffects.None, 0.5f);
                  yPos += RelativityGame.FontVedana22.LineSpacing + 5; 
                  if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                  {
                     yPos += 15;
                  }
                }
                else
                {
                    spriteBatch.DrawString(RelativityGame.FontVedana18, lines[i], location, Color.White, 0, origin, 1.0f, SpriteEffects.None, 0.5f);
                    yPos += RelativityGame.FontVedana18.LineSpacing;
                    if((textPopupFlags&TextPopupFlags_SelectionSpacing)!=0)
                    {
                        yPos += 5;
                    }

                }
            }
            // Buttons are drawn after the text, so icons created by AddTextFrom sit over their
            // reserved spaces.
            RenderButtons(spriteBatch,gameTime);
            base.Render(spriteBatch, gameTime);

        }
    }
}
