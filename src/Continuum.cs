/*
 * Builds a ground grid of 39 by 28 vertices that follows the camera, lifts each point by the
 * height contributions of nearby objects and tints it with scrolling colour bands.
 * LoadRelativityContent must run first: it creates the effect and fills the fixed index tables
 * that pair neighbouring vertices. Render then rewrites each shaped vertex's position and colour
 * every frame and draws the line list. Vertex i always sits in row i / 39 and column i % 39, so
 * the tables stay valid while positions change.
 */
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

        /// <summary>
        /// xsize is 39 columns and zsize is 28 rows; the point, line and index counts below follow
        /// from these and must be recomputed if a grid count changes.
        /// </summary>
        protected const int xsize = LEFT_GRIDSQUARES + RIGHT_GRIDSQUARES + 1;

        protected const int zsize = UP_GRIDSQUARES + DOWN_GRIDSQUARES + 1;

        /// <summary>
        /// 39 × 28 = 1092 points; 28 × 38 = 1064 horizontal plus 39 × 27 = 1053 vertical segments
        /// give 2117 lines and 4234 line indices.
        /// </summary>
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
                    int line = i * (xsize - 1) + j;
                    this.lineListIndices[2 * line] = (short)(i * xsize + j);
                    this.lineListIndices[2 * line + 1] = (short)(i * xsize + j + 1);
                }
            }
            // Vertical segments follow the 1064 horizontal ones, 27 per column, each joining a
            // vertex to the one directly below it at index + 39.
            int firstVerticalLine = 1064;
            for (int j = 0; j < xsize; j++)
            {
                for (int i = 0; i < zsize - 1; i++)
                {
                    int line = j * (zsize - 1) + i + firstVerticalLine;
                    this.lineListIndices[2 * line] = (short)(j + i * xsize);
                    this.lineListIndices[2 * line + 1] = (short)(j + i * xsize + xsize);
                }
            }
            // Strip indices snake across the rows: even rows run left to right and odd rows right
            // to left, and the manual i++ makes each outer pass cover two rows, so rows join
            // without restarting the strip. Each row writes 1 + 2 × 38 = 77 indices.
            int stripIndex = 0;
            for (int i = 0; i < zsize - 1; i++)
            {
                this.triStripIndices[stripIndex++] = (short)(xsize * i);
                for (int j = 0; j < xsize - 1; j++)
                {
                    this.triStripIndices[stripIndex++] = (short)(xsize * (i + 1) + j);
                    this.triStripIndices[stripIndex++] = (short)(xsize * i + j + 1);
                }
                i++;
                if (i < zsize - 1)
                {
                    this.triStripIndices[stripIndex++] = (short)(xsize * i + xsize - 1);
                    for (int j = xsize - 1; j > 0; j--)
                    {
                        this.triStripIndices[stripIndex++] = (short)(xsize * (i + 1) + j);
                        this.triStripIndices[stripIndex++] = (short)(xsize * i + j - 1);
                    }
                }
            }
            // This turns culling off on the shared device, so it affects everything drawn
            // afterwards, not just the grid.
            base.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        }

        public void Update()
        {
        }

        public void Render(GameTime gameTime, Object objectListHead)
        {
            // Bands scroll at two units per second; wrapping at 10000 keeps the float small enough
            // to hold fractions.
            this.lineMove += (float)gameTime.ElapsedGameTime.TotalSeconds * 2f;
            if (this.lineMove > 10000f)
            {
                this.lineMove -= 10000f;
            }
            this.basicEffect.Projection = RelativityGame.Camera.CameraProjectionMatrix;
            this.basicEffect.View = RelativityGame.Camera.CameraViewMatrix;
            base.Draw(gameTime);
            this.basicEffect.CurrentTechnique.Passes[0].Apply();
            // Snapping the look-at point to multiples of gridSize makes the grid move in whole
            // squares, so its lines stay put in world space; e.g. with gridSize 6, X = 14 gives
            // 2.33, rounds to 2 and ends as 12.
            Microsoft.Xna.Framework.Vector3 cameraLookAt = RelativityGame.Camera.CameraLookAt;
            cameraLookAt.X /= this.gridSize;
            cameraLookAt.X = (float)Math.Round(cameraLookAt.X, 0);
            cameraLookAt.X *= this.gridSize;
            cameraLookAt.Z /= this.gridSize;
            cameraLookAt.Z = (float)Math.Round(cameraLookAt.Z, 0);
            cameraLookAt.Z *= this.gridSize;
            for (int i = 0; i < NUM_POINTS; i++)
            {
                this.heights[i] = 0f;
            }
            for (int i = -UP_GRIDSQUARES; i <= DOWN_GRIDSQUARES; i++)
            {
                float z = i * this.gridSize + cameraLookAt.Z;
                float zDivisor = z;
                // A row near z = 0 would divide by almost nothing, so a fixed divisor replaces it.
                if (zDivisor < 0.5f && zDivisor > -0.5f)
                {
                    zDivisor = 2001f;
                }
                // Per-row values come from rounding remainders, which lie within ±0.05: halfPeriod
                // therefore falls between 2.5 and 3.5 and rowPhase between 1000 and 1050, and both
                // vary with z only.
                float ratio = 3319f / zDivisor;
                float rowPhase = (float)Math.Round(ratio, 1);
                float halfPeriod = Math.Abs(20f * (ratio - rowPhase)) + 2.5f;
                ratio = 3571f / zDivisor;
                rowPhase = (float)Math.Round(ratio, 1);
                rowPhase = Math.Abs(1000f * (ratio - rowPhase)) + 1000f;
                for (int j = -LEFT_GRIDSQUARES; j <= RIGHT_GRIDSQUARES; j++)
                {
                    Microsoft.Xna.Framework.Vector2 vec = new Microsoft.Xna.Framework.Vector2(j * this.gridSize + cameraLookAt.X, z);
                    int idx = j + RIGHT_GRIDSQUARES + (i + UP_GRIDSQUARES) * xsize;
                    // Beyond this cutoff points stay flat and keep their last colour; e.g. row 5
                    // shapes only |j| ≤ 7, while rows -7 and further back are shaped across the
                    // full width.
                    if (Math.Abs(j) + i > 12)
                    {
                        this.heights[idx] = 0f;
                        this.vertices[idx].Position = new Microsoft.Xna.Framework.Vector3(vec.X, this.heights[idx], z);
                    }
                    else
                    {
                        float height = 0f;
                        // Sums the modifiers of every object in the linked list whose effect
                        // rectangle strictly contains the point; vec.Y holds the world z.
                        for (Object obj = objectListHead; obj != null; obj = obj.Next)
                        {
                            if (vec.X > obj.EffectMin.X && vec.X < obj.EffectMax.X && vec.Y > obj.EffectMin.Y && vec.Y < obj.EffectMax.Y)
                            {
                                height += obj.GetHeightModifier(vec);
                            }
                        }
                        this.heights[idx] = height;
                        this.vertices[idx].Position = new Microsoft.Xna.Framework.Vector3(vec.X, this.heights[idx], z);
                        // Folds a sawtooth into a triangle wave: shade climbs to halfPeriod and
                        // then falls back, and the division maps it to 0 to 1, so blue spans 130
                        // to 255 while red and green reach 60 and 30.
                        float shade = (vec.X + rowPhase + this.lineMove) % (2f * halfPeriod);
                        if (shade > halfPeriod)
                        {
                            shade = 2f * halfPeriod - shade;
                        }
                        shade /= halfPeriod;
                        this.vertices[idx].Color = new Microsoft.Xna.Framework.Color((byte)(shade * 60f), (byte)(shade * 30f), (byte)(125f * shade + 130f));
                    }
                }
            }
            base.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineList, this.vertices, 0, NUM_POINTS, this.lineListIndices, 0, NUM_LINES);
        }
    }
}
