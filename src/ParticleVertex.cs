/*
 * Defines the per-vertex layout for particles: position, velocity, a random colour and a time
 * value, 32 bytes per vertex. Position and velocity are three floats each at offsets 0 and 12, the
 * colour takes four bytes at 24, and the time float sits at 28.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    /// <summary>
    /// VertexElements must match the field order and sizes. Velocity reaches the vertex shader
    /// through the Normal semantic and Time through the first TextureCoordinate, while SizeInBytes
    /// equals 12 + 12 + 4 + 4.
    /// </summary>
    struct ParticleVertex
    {
        // The position at which a rocket will explode along its line of flight.
        public Vector3 Position;

        // The particle velocity, equal to the rocket velocity at its moment of detonation.
        // This is multiplied by the Time value to make the particle drift backward along
        // the rocket's trail, leaving a smoke trail effect. It can also be set to a value
        // other than zero, causing particles in a moving rocket to accelerate away from
        // the trail, and potentially even form loops.
        public Vector3 Velocity;

        // Each particle has a random value, which is used to move the
        // particles closer/further from the trail, randomize the directions
        // the particles are scattered, and vary their appearance (size, rotation and color)
        public Color Random;

        // Each particle has a time value, which creates the aging effect causing particles to
        // disappear by moving in the same direction, at a speed that is dependent on the 
        // age of the particle. If the Time value is negative, the particle will be displayed as
        // part of the rocket trail just before the explosion. If it is positive, the particle will
        // be part of the expanding blast.
        public float Time;

        // The vertex element declarations are second
        // just after the vertex struct declaration
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(
                0, // offset 0 bytes
                VertexElementFormat.Vector3, // 3D position
                VertexElementUsage.Position, // position semantic
                0),   // index 0

            new VertexElement(
                sizeof(float) * 3,
                VertexElementFormat.Vector3,
                VertexElementUsage.Normal,   // normals semantic
                0),  // index 0

            new VertexElement(
                sizeof(float) * 6,
                VertexElementFormat.Color,  
                VertexElementUsage.Color,    // color semantic
                0), // index 0

            new VertexElement(
                sizeof(float) * 7,
                VertexElementFormat.Single, 
                VertexElementUsage.TextureCoordinate, // texture coordinate semantic
                0) // 0 = first pair in VS
        };

        // This is used when loading the compiled content to define the vertex size
        // with the creation of the particle vertex buffer
        public const int SizeInBytes = 32;
    }
}
