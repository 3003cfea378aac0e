/*
 * A very light map object of type 3. When hit by a projectile, it reports the kill to the current
 * flow controller, then destroys itself with particles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Relativity
{
    public class Debris : Object
    {
        public Debris()
        {
            speedModifier = 1.0f;
            Mass = 0.001f;
            Type = Object.ObjectType_Debris;
        }

        public override Color GetMapColor()
        {
            return new Color(255, 0, 0, 50);
        }
        public override void HitByProjectile(Projectile Proj)
        {
            // The flow controller is notified before Destroy, while the debris still exists.
            RelativityGame.CurrentFlowController.LaserDestroyedDebris(this,Proj);
            Destroy(true);
        }
    }
}
