using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class Continuum : DrawableGameComponent
    {
        public const int LEFT_GRIDSQUARES = 19;

        public const int RIGHT_GRIDSQUARES = 19;

        public const int UP_GRIDSQUARES = 22;

        public const int DOWN_GRIDSQUARES = 5;

        protected const int xsize = LEFT_GRIDSQUARES + RIGHT_GRIDSQUARES + 1;

        protected const int zsize = UP_GRIDSQUARES + DOWN_GRIDSQUARES + 1;

        protected const int NUM_POINTS = 1092;

        protected const int NUM_LINES = 2117;

        protected const int NUM_LINE_IDXS = 4234;

        protected const int NUM_TRIS = 2088;

        protected const int NUM_TRI_IDXS = 2090;

        private BasicEffect basicEffect;

        private VertexPositionColor[] vertices = new VertexPositionColor[NUM_POINTS];

        protected float[] heights = new float[NUM_POINTS];

        protected float gridSize;

        protected float lineWidth;

        protected float lineMove;

        private short[] lineListIndices = new short[NUM_LINE_IDXS];

        private short[] triStripIndices = new short[NUM_TRI_IDXS];

        public float GridSize
        {
            get
            {
                return this.gridSize;
            }
            set
            {
                this.gridSize = value;
            }
        }

        public Continuum(Game game) : base(game)
        {
            this.gridSize = 6f;
            this.lineWidth = 0.2f;
            this.lineMove = 0f;
        }

        public void LoadRelativityContent()
        {
            base.LoadContent();
            this.basicEffect = new BasicEffect(base.GraphicsDevice);
            this.basicEffect.VertexColorEnabled = true;
            for (int i = 0; i < NUM_POINTS; i++)
            {
                this.vertices[i].Position = new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f);
                this.vertices[i].Color = new Microsoft.Xna.Framework.Color(100, 58, 250, 255);
            }
            for (int i = 0; i < zsize; i++)
            {
                for (int j = 0; j < xsize - 1; j++)
                {
                    int num = i * (xsize - 1) + j;
                    this.lineListIndices[2 * num] = (short)(i * xsize + j);
                    this.lineListIndices[2 * num + 1] = (short)(i * xsize + j + 1);
                }
            }
            int num2 = 1064;
            for (int j = 0; j < xsize; j++)
            {
                for (int i = 0; i < zsize - 1; i++)
                {
                    int num = j * (zsize - 1) + i + num2;
                    this.lineListIndices[2 * num] = (short)(j + i * xsize);
                    this.lineListIndices[2 * num + 1] = (short)(j + i * xsize + xsize);
                }
            }
            int num3 = 0;
            for (int i = 0; i < zsize - 1; i++)
            {
                this.triStripIndices[num3++] = (short)(xsize * i);
                for (int j = 0; j < xsize - 1; j++)
                {
                    this.triStripIndices[num3++] = (short)(xsize * (i + 1) + j);
                    this.triStripIndices[num3++] = (short)(xsize * i + j + 1);
                }
                i++;
                if (i < zsize - 1)
                {
                    this.triStripIndices[num3++] = (short)(xsize * i + xsize - 1);
                    for (int j = xsize - 1; j > 0; j--)
                    {
                        this.triStripIndices[num3++] = (short)(xsize * (i + 1) + j);
                        this.triStripIndices[num3++] = (short)(xsize * i + j - 1);
                    }
                }
            }
            base.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        }

        public void Update()
        {
        }

        public void Render(GameTime gameTime, Object objectListHead)
        {
            this.lineMove += (float)gameTime.ElapsedGameTime.TotalSeconds * 2f;
            if (this.lineMove > 10000f)
            {
                this.lineMove -= 10000f;
            }
            this.basicEffect.Projection = RelativityGame.Camera.CameraProjectionMatrix;
            this.basicEffect.View = RelativityGame.Camera.CameraViewMatrix;
            base.Draw(gameTime);
            this.basicEffect.CurrentTechnique.Passes[0].Apply();
            Microsoft.Xna.Framework.Vector3 cameraLookAt = RelativityGame.Camera.CameraLookAt;
            cameraLookAt.X /= this.gridSize;
            cameraLookAt.X = (float)Math.Round((double)cameraLookAt.X, 0);
            cameraLookAt.X *= this.gridSize;
            cameraLookAt.Z /= this.gridSize;
            cameraLookAt.Z = (float)Math.Round((double)cameraLookAt.Z, 0);
            cameraLookAt.Z *= this.gridSize;
            int num = 0;
            int num2 = 0;
            for (int i = 0; i < NUM_POINTS; i++)
            {
                this.heights[i] = 0f;
            }
            for (int i = -UP_GRIDSQUARES; i <= DOWN_GRIDSQUARES; i++)
            {
                float num3 = (float)i * this.gridSize + cameraLookAt.Z;
                float num4 = num3;
                if (num4 < 0.5f && num4 > -0.5f)
                {
                    num4 = 2001f;
                }
                float num5 = 3319f / num4;
                float num6 = (float)Math.Round((double)num5, 1);
                float num7 = Math.Abs(20f * (num5 - num6)) + 2.5f;
                num5 = 3571f / num4;
                num6 = (float)Math.Round((double)num5, 1);
                num6 = Math.Abs(1000f * (num5 - num6)) + 1000f;
                for (int j = -LEFT_GRIDSQUARES; j <= RIGHT_GRIDSQUARES; j++)
                {
                    Microsoft.Xna.Framework.Vector2 vec = new Microsoft.Xna.Framework.Vector2((float)j * this.gridSize + cameraLookAt.X, num3);
                    int num8 = j + RIGHT_GRIDSQUARES + (i + UP_GRIDSQUARES) * xsize;
                    if (Math.Abs(j) + i > 12)
                    {
                        this.heights[num8] = 0f;
                        this.vertices[num8].Position = new Microsoft.Xna.Framework.Vector3(vec.X, this.heights[num8], num3);
                        num2++;
                    }
                    else
                    {
                        num++;
                        float num9 = 0f;
                        for (Object currAddr = objectListHead; currAddr != null; currAddr = currAddr.Next)
                        {
                            if (vec.X > currAddr.EffectMin.X && vec.X < currAddr.EffectMax.X && vec.Y > currAddr.EffectMin.Y && vec.Y < currAddr.EffectMax.Y)
                            {
                                num9 += currAddr.GetHeightModifier(vec);
                            }
                        }
                        this.heights[num8] = num9;
                        this.vertices[num8].Position = new Microsoft.Xna.Framework.Vector3(vec.X, this.heights[num8], num3);
                        float num12 = ((float)vec.X + num6 + this.lineMove) % (2f * num7);
                        if (num12 > num7)
                        {
                            num12 = 2f * num7 - num12;
                        }
                        num12 /= num7;
                        this.vertices[num8].Color = new Microsoft.Xna.Framework.Color((byte)(num12 * 60f), (byte)(num12 * 30f), (byte)(125f * num12 + 130f));
                    }
                }
            }
            base.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineList, this.vertices, 0, NUM_POINTS, this.lineListIndices, 0, NUM_LINES);
        }
    }
}
