/*
 * Models a space-time ripple as an object that adds a height offset and slope to points around it.
 * A forwards wave is a patch 2*wLength long and 2*wWidth wide, aligned with the velocity it had at
 * Setup and carried along with the object; an outwards wave is a ring whose radius is kept in
 * wWidth, grows at spreadSpeed per second and destroys the wave once it passes maxSpread. Setup
 * must run after position and velocity are set, and Update then moves the effect bounds each
 * frame. Nearby ships reduce waveDamp through InCheckRadius, which scales every height the queries
 * return.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Relativity
{
    public class SpaceTimeWave : Object
    {
        public const int WaveType_Forwards = 1;
        public const int WaveType_Outwards = 2;

        /// <summary>
        /// wLength is the half-length of a forwards patch and the half-thickness of an outwards
        /// ring; waveLength sets the ripple spacing, one radian of phase per waveLength units.
        /// </summary>
        protected float wLength;
        protected float wWidth;
        protected float stengthAtCentre;
        protected float waveLength;
        protected Vector2 direction;
        protected Vector2 tangent;
        protected float maxSpread;
        protected float spreadSpeed;
        /// <summary>
        /// Ring radius beyond which an outwards wave's height falls off as spreadDropoffBasis
        /// divided by the radius.
        /// </summary>
        protected float spreadDropoffBasis;
        protected int waveType;


        public float StengthAtCentre { get { return stengthAtCentre; } set { stengthAtCentre = value; } }
        public int WaveType { get { return waveType; } set { waveType = value; } }
        public float WWidth { get { return wWidth; } set { wWidth = value;  } }

        public SpaceTimeWave()
        {
            wLength = 90;
            wWidth = 78;
            stengthAtCentre = 16;
            spreadDropoffBasis = 45;
            waveLength = 8;
            type = Object.ObjectType_Wave;
            waveType = WaveType_Forwards;
            spreadSpeed = 20;

            // maxSpread comes from the power range, so an outwards ring lives until its radius
            // exceeds that range.
            maxSpread = RelativityGame.POWER_MAX_RANGE;
            checkRadius = RelativityGame.POWER_MAX_RANGE_CHECK_RADIUS;

        }
        /// <summary>
        /// The field order here must match LoadObjectData line for line, after the base object's
        /// data.
        /// </summary>
        public override void SaveObjectData(StreamWriter sw)
        {
            base.SaveObjectData(sw);
            RelativityGame.Write(sw, wLength);
            RelativityGame.Write(sw, wWidth);
            RelativityGame.Write(sw, stengthAtCentre);
            RelativityGame.Write(sw, waveLength);
            RelativityGame.Write(sw, direction);
            RelativityGame.Write(sw, tangent);
            RelativityGame.Write(sw, maxSpread);
            RelativityGame.Write(sw, spreadSpeed);
            RelativityGame.Write(sw, spreadDropoffBasis);
            RelativityGame.Write(sw, waveType);
        }
        public override void LoadObjectData(StreamReader sr)
        {
            base.LoadObjectData(sr);
            string s1;
            s1 = sr.ReadLine();
            // Floats are parsed with the invariant culture so the decimal separator does not
            // depend on the current locale.
            wLength = (float)Convert.ToDouble(s1, System.Globalization.CultureInfo.InvariantCulture);
            s1 = sr.ReadLine();
            wWidth = (float)Convert.ToDouble(s1, System.Globalization.CultureInfo.InvariantCulture);
            s1 = sr.ReadLine();
            stengthAtCentre = (float)Convert.ToDouble(s1, System.Globalization.CultureInfo.InvariantCulture);
            s1 = sr.ReadLine();
            waveLength = (float)Convert.ToDouble(s1, System.Globalization.CultureInfo.InvariantCulture);
            direction = RelativityGame.ReadVector2(sr);
            tangent = RelativityGame.ReadVector2(sr);
            s1 = sr.ReadLine();
            maxSpread = (float)Convert.ToDouble(s1, System.Globalization.CultureInfo.InvariantCulture);
            s1 = sr.ReadLine();
            spreadSpeed = (float)Convert.ToDouble(s1, System.Globalization.CultureInfo.InvariantCulture);
            s1 = sr.ReadLine();
            spreadDropoffBasis = (float)Convert.ToDouble(s1, System.Globalization.CultureInfo.InvariantCulture);
            s1 = sr.ReadLine();
            waveType = Convert.ToInt32(s1);

        }

        /// <summary>
        /// Forwards: direction is the unit velocity and tangent is that vector turned a quarter
        /// turn, the two forming the patch's local axes. Outwards: the first bounds span the
        /// starting wWidth, which is then reset to 0 so the ring grows from the centre.
        /// </summary>
        public void Setup()
        {
            if (waveType == WaveType_Forwards)
            {
                direction = velocity;
                direction.Normalize();
                tangent = new Vector2(-direction.Y, direction.X);

                effectMin = position - new Vector2(wLength, wLength);
                effectMax = position + new Vector2(wLength, wLength);
            }
            else
            {
                effectMin = position - new Vector2(wWidth, wWidth);
                effectMax = position + new Vector2(wWidth, wWidth);
                wWidth = 0;
            }
        }

        public override void Update(Object objectListHead, GameTime gameTime)
        {
            base.Update(objectListHead, gameTime);

            if (waveType == WaveType_Forwards)
            {
                effectMin = position - new Vector2(wLength, wLength);
                effectMax = position + new Vector2(wLength, wLength);
            }
            else
            {
                // Outwards bounds use the radius from before this frame's growth. Example: at
                // spreadSpeed 20 and a 1/60 s frame the radius grows by about 0.33 units.
                effectMin = position - new Vector2(wWidth, wWidth);
                effectMax = position + new Vector2(wWidth, wWidth);

                float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                wWidth += elapsedSeconds * spreadSpeed;
                if (wWidth > maxSpread)
                    Destroy(false);
            }
        }

        /// <summary>
        /// Draws nothing; the wave acts only through the height and gradient queries.
        /// </summary>
        public override void Render()
        {

        }
        /// <summary>
        /// Returns the height offset at Pos and writes the slope into Gradient; on the early
        /// out-of-range returns Gradient is left as passed in. GetHeightModifier computes the same
        /// heights without the slope.
        /// </summary>
        public float GetHeightandGradientModifier(Vector2 Pos, ref Vector2 Gradient)
        {
            float ret = 0.0f;
            Vector2 dif = Pos - position;
            if (waveType != WaveType_Outwards)
            {
                float uDif = Vector2.Dot(dif, direction);
                float vDif = Vector2.Dot(dif, tangent);

                if (uDif > wLength || uDif < -wLength || vDif > wWidth || vDif < -wWidth)
                    return 0.0f;

                // Height is cos(uDif/waveLength) times a falloff that is 1 at the centre and 0 at
                // normalised distance 1, scaled by strength and waveDamp. Example: uDif 45 and
                // vDif 0 with wLength 90 give u 0.5 and falloff 0.5, so the factor is 8 times
                // waveDamp, multiplied by cos(5.625).
                float vuDif = uDif / (waveLength);
                float cosVal = (float)Math.Cos(vuDif);

                float u = uDif / wLength;

                float v = vDif / wWidth;
                float l = (float)Math.Sqrt(u * u + v * v);
                if (l > 1)
                    l = 1.0f;
                l = 1.0f - l;

                l *= stengthAtCentre * waveDamp;


                // The slope lies only along the travel direction, in proportion to the sine of the
                // phase, and positive sine values are boosted by 1.7.
                float drdl = 6.0f * l / wLength;
                float sinVal = (float)Math.Sin(vuDif);
                if (sinVal > 0)
                    sinVal *= 1.7f;
                Gradient = direction * sinVal * drdl;

                ret = cosVal * l;
            }
            else
            {
                float len = dif.Length();

                // uDif is 0 at wLength inside the ring front, so the ring is nonzero for radii
                // from wWidth-2*wLength to wWidth and peaks at wWidth-wLength.
                float uDif = len + wLength - wWidth;

                if (uDif > wLength || uDif < -wLength)
                    return 0;

                float vuDif = uDif / (waveLength);
                float cosVal = (float)Math.Cos(vuDif);

                if (uDif < 0)
                    uDif = -uDif;

                float gUdif = uDif / wLength;
                gUdif = 1.0f - gUdif;
                float div = 1.0f;
                // Example: with spreadDropoffBasis 45 and a radius of 90, div is 0.5, which halves
                // the ring's height.
                if (wWidth > spreadDropoffBasis)
                {
                    div = spreadDropoffBasis / wWidth;
                }

                float l = stengthAtCentre * waveDamp * gUdif * div;


                ret = l * cosVal;

                // Near the centre the radial direction is undefined, so the slope is set to zero
                // instead of normalising a near-zero vector.
                if (len > 0.001f)
                {
                    float drdl = 6.0f * l / wLength;
                    float sinVal = (float)Math.Sin(vuDif);
                    if (sinVal > 0)
                        sinVal *= 1.7f;
                    dif.Normalize();

                    Gradient = dif * sinVal *drdl;
                }
                else
                {
                    Gradient = new Vector2(0);

                }
            }
            return ret;
        }
        public override float GetHeightandGradientModifier(Vector2 Pos, ref Vector2 Gradient, Object OtherObject)
        {
            // A wave contributes nothing when queried on its own behalf.
            if (OtherObject == this)
            {
                Gradient = new Vector2(0);
                return 0.0f;
            }
            return GetHeightandGradientModifier(Pos, ref Gradient);
        }

        public override float GetProjectileHeightandGradientModifier(Vector2 Pos, ref Vector2 Gradient, Projectile OtherObject)
        {
            return GetHeightandGradientModifier(Pos, ref Gradient);
        }

        public override void InCheckRadius(Object Obj, float dist)
        {
            // Only ships closer than SPACETIMEWAVE_INCHECKRADIUS_DEFAULT damp the wave, and each
            // call multiplies waveDamp again. Inside WAVE_DEFLECTDISTANCE the maximum multiplier
            // applies; further out it is MAX*(1-l)+MIN with l = (radius -
            // dist)/WAVE_DEFLECTDISTANCERANGE. The stored ship and distance are those of the
            // latest qualifying call.
            if (Obj.Type == Object.ObjectType_Ship && dist < RelativityGame.SPACETIMEWAVE_INCHECKRADIUS_DEFAULT)
            {
                if (dist < RelativityGame.WAVE_DEFLECTDISTANCE)
                {
                    float dampMultiplier = RelativityGame.WAVE_DAMPMULTIPLIERMAX;
                    waveDamp *= dampMultiplier;
                }
                else
                {
                    float l = (RelativityGame.SPACETIMEWAVE_INCHECKRADIUS_DEFAULT - dist) / RelativityGame.WAVE_DEFLECTDISTANCERANGE;
                    float dampMultiplier = RelativityGame.WAVE_DAMPMULTIPLIERMAX * (1.0f - l) + RelativityGame.WAVE_DAMPMULTIPLIERMIN;
                    waveDamp *= dampMultiplier;
                }

                nearestEnemyObject = Obj;
                distToObject = dist;
            }
        }

        public override float GetHeightModifier(Vector2 Pos)
        {
            float ret = 0.0f;
            Vector2 dif = Pos-position;
            if (waveType != WaveType_Outwards)
            {
                float uDif = Vector2.Dot(dif, direction);
                float vDif = Vector2.Dot(dif, tangent);

                if (uDif > wLength || uDif < -wLength || vDif > wWidth || vDif < -wWidth)
                    return 0.0f;

                float vuDif = uDif / (waveLength);
                float cosVal = (float)Math.Cos(vuDif);

                float u = uDif / wLength;
                float v = vDif / wWidth;
                float l = (float)Math.Sqrt(u * u + v * v);
                if (l > 1)
                    l = 1.0f;
                l = 1.0f - l;

                l *= stengthAtCentre * waveDamp;

                ret = cosVal * l;
            }
            else
            {
                float len = dif.Length();

                float uDif = len+wLength-wWidth;

                // Taking the absolute value before the range test covers the same band as the
                // gradient version, and cosine is even, so both give the same height.
                if (uDif < 0)
                    uDif = -uDif;

                if (uDif > wLength)
                    return 0;

                float vuDif = uDif / (waveLength);
                float cosVal = (float)Math.Cos(vuDif);

                float gUdif = uDif / wLength;
                gUdif = 1.0f - gUdif;
                float div = 1.0f;
                if (wWidth > spreadDropoffBasis)
                {
                    div = spreadDropoffBasis / wWidth;
                }

                ret = stengthAtCentre * waveDamp * gUdif * div * cosVal;

            }

            return ret;
        }
    }
}
