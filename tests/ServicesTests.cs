// The in-game services: what happens when objects meet (RelativityGame.Collision), a laser
// shot meeting an object (ProjectileHit), the leading shot (CalculateProjectileDirection) and the HUD
// time text and colour. Objects are built and launched the way the controllers and planets do, in the
// tutorial's galaxy, and the game's own frames bring them together.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Relativity.Tests
{
    [Collection("Game")]
    public class ServicesTests
    {
        readonly GameFixture f;
        public ServicesTests(GameFixture fixture) { f = fixture; }

        static Galaxy G { get { return RelativityGame.Galaxies[0]; } }

        static IEnumerable<Object> All()
        {
            for (Object o = G.HeavyObjectListHead; o != null; o = o.Next)
                yield return o;
        }

        static Planet Home { get { return All().OfType<Planet>().First(p => p.OwnerGod == 0); } }

        // an unowned planet the player can (or cannot) settle
        static Planet FreePlanet(bool settleable)
        {
            return All().OfType<Planet>().First(p => p.OwnerGod < 0 && p.PlayerPlanet == null &&
                (p.HabitableLevel <= RelativityGame.Gods[0].TerraformLevel) == settleable);
        }

        void StartTutorial()
        {
            RelativityGame.TheGame.GotoFrontEnd();
            RelativityGame.TheGame.StartTutorial();
            f.Frames(2);
        }

        // A ship built at home as PlayerPlanet.AddNewShip does, launched as an autopilot launch does.
        static Ship LaunchShip()
        {
            Ship s = new Ship();
            s.TextureName = "ships/ship1";
            s.LoadRelativityContent();
            s.ObjectFlags |= 4;
            Home.AddDockedShip(s);
            s.Launched();
            s.Launch(new Vector2(1, 0), 1.0f);
            return s;
        }

        // Space junk as the tutorial makes it.
        static Debris NewDebris(Vector2 pos)
        {
            Debris d = new Debris();
            d.Position = pos;
            d.Mass = 0.1f;
            d.SpeedModifier = 2.5f;
            d.Radius = 2.4f;
            d.TextureName = "SpaceJunk/Junk1";
            G.AddHeavyObject(d);
            d.LoadRelativityContent();
            return d;
        }

        // puts the mover on the target, moving with it, and lets the game run
        void Touch(Object mover, Object target)
        {
            mover.Position = target.Position;
            mover.Velocity = target.Velocity;
            f.Frames(3);
        }

        static float Distance(Object a, Vector2 b) { return Vector2.Distance(a.Position, b); }

        // The arrow keys launch and thrust the controlled ship (fuel and time gauges go
        // down) and I/J/K/L fire its lasers; a shot breaks the space junk it meets.
        [Fact]
        public void ArrowKeysFlyTheLaunchedShipAndLaserKeysShootJunk()
        {
            StartTutorial();
            Ship s = new Ship();
            s.TextureName = "ships/ship1";
            s.LoadRelativityContent();
            Home.AddDockedShip(s);
            RelativityGame.MainScreen.LaunchShip(s);
            Assert.Same(s, RelativityGame.MainScreen.ControlledShip);

            f.Press(Keys.Up);
            Assert.Null(s.DockedWith);
            // out of the home system, where no planet pulls it back
            s.Position = new Vector2(-400, -100);
            s.Velocity = Vector2.Zero;
            float fuel = s.Fuel, time = s.TimeRemaining;
            f.Press(Keys.Right);
            f.Press(Keys.Right);
            Assert.True(s.Velocity.X > 0.3f && Math.Abs(s.Velocity.Y) < 0.1f);
            Assert.True(s.Fuel < fuel && s.TimeRemaining < time);
            GaugePopup fuelGauge = (GaugePopup)typeof(RelativityScreen).GetField("fuelGauge", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RelativityGame.MainScreen);
            GaugePopup timeGauge = (GaugePopup)typeof(RelativityScreen).GetField("timeGauge", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(RelativityGame.MainScreen);
            Assert.True(fuelGauge.CurrentLevel < fuelGauge.MaxLevel && timeGauge.CurrentLevel < timeGauge.MaxLevel);

            s.LaserPower = 100;
            s.Velocity = Vector2.Zero;
            Debris junk = NewDebris(s.Position + new Vector2(15, 0));
            junk.Velocity = Vector2.Zero;
            f.Press(Keys.L);
            f.Frames(20);
            Assert.True(junk.FadeOutTime > 0);

            // exactly the top speed, with nothing pulling, keeps gamma finite
            s.Position = new Vector2(-3000, -3000);
            s.Velocity = new Vector2(40, 0);
            f.Frames(2);
            Assert.True(float.IsFinite(s.Gamma));
        }

        // ENGINE §2.5 Collision, ship cases: a ship settles a free planet it can live on, joins the
        // attack on an enemy planet, and burns up in a star or the black hole.
        [Fact]
        public void ArrivingShipSettlesFreePlanetAttacksEnemyPlanetAndBurnsUpInStarOrBlackHole()
        {
            StartTutorial();
            Planet free = FreePlanet(true);
            Ship settler = LaunchShip();
            Touch(settler, free);
            Assert.Equal(0, free.OwnerGod);
            Assert.Same(settler, free.DockedListHead);

            Planet enemy = FreePlanet(false);
            enemy.SetSquishianPlanet();
            Ship attacker = LaunchShip();
            Touch(attacker, enemy);
            Assert.Same(attacker, enemy.AttackListHead);
            // the battle is heard only at a sound effect volume above zero
            int sfx = RelativityGame.Options[1];
            FieldInfo battle = typeof(SoundManager).GetField("playingBattle", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                RelativityGame.Camera.CameraLookAt = new Vector3(enemy.Position.X, 0, enemy.Position.Y + 15);
                RelativityGame.Options[1] = 1;
                f.Frames(2);
                Assert.Null(battle.GetValue(RelativityGame.SoundManager));
            }
            finally
            {
                RelativityGame.Options[1] = sfx;
            }
            // every attacker goes down with the planet
            Ship second = LaunchShip();
            Touch(second, enemy);
            Assert.Same(second, attacker.NextDocked);
            enemy.Destroy(false);
            Assert.Null(enemy.AttackListHead);
            Assert.True(attacker.FadeOutTime > 0 && second.FadeOutTime > 0);

            BlackHole hole = new BlackHole();
            hole.Position = new Vector2(-400, -150);
            G.AddHeavyObject(hole);
            hole.LoadRelativityContent();
            foreach (Object burner in new Object[] { All().OfType<Star>().First(), hole })
            {
                Ship s = LaunchShip();
                Touch(s, burner);
                Assert.True(s.FadeOutTime > 0);
                Assert.Equal(0.0f, burner.FadeOutTime);
            }
        }

        // Debris breaks up on planets and stars; the planet stays as it was.
        [Fact]
        public void DebrisBreaksOnPlanetsAndStars()
        {
            StartTutorial();
            Planet home = Home;
            float pop = home.PlayerPlanet.Population;
            foreach (Object target in new Object[] { home, All().OfType<Star>().First() })
            {
                Debris d = NewDebris(target.Position);
                Touch(d, target);
                Assert.True(d.FadeOutTime > 0);
            }
            Assert.Equal(0, home.OwnerGod);
            Assert.True(home.PlayerPlanet.Population >= pop);
        }

        // An entrance moves what touches it to its exit; the exit carries nothing back, and
        // something already breaking up is not carried.
        [Fact]
        public void WormholeEntranceCarriesToItsExitOnly()
        {
            StartTutorial();
            // laid as the wormhole device lays them (Ship.PassButtonPress, LayWormholeEnd)
            Wormhole entrance = new Wormhole();
            entrance.OwnerGod = 0;
            entrance.Position = new Vector2(-400, -150);
            entrance.IsFixed = true;
            G.AddHeavyObject(entrance);
            entrance.LoadRelativityContent();
            Wormhole exit = new Wormhole();
            exit.OwnerGod = 0;
            exit.Position = new Vector2(-250, -150);
            exit.IsFixed = true;
            exit.IsEnd = true;
            exit.LinkedWormhole = new ObjectLink(entrance);
            entrance.LinkedWormhole = new ObjectLink(exit);
            exit.TextureName = "Planet21";
            G.AddHeavyObject(exit);
            exit.LoadRelativityContent();

            Debris carried = NewDebris(entrance.Position);
            Debris atExit = NewDebris(exit.Position);
            Debris broken = NewDebris(entrance.Position);
            broken.Destroy(false);
            f.Frames(2);
            Assert.True(Distance(carried, exit.Position) < 3);
            Assert.True(Distance(atExit, exit.Position) < 3);
            Assert.True(Distance(broken, entrance.Position) < 3);
        }

        // ENGINE §2.5 ProjectileHit: a shot takes off its damage once, however many frames it
        // overlaps the ship, and stops there instead of going on to what lies behind.
        [Fact]
        public void ShotHitsOnceAndStopsAtTheFirstObject()
        {
            StartTutorial();
            // a Squishian attacker as Squishian.cs builds one, drifting still
            Ship enemy = new Ship();
            enemy.Radius = 2.5f;
            enemy.CurrentShield = 1000;
            enemy.OwnerGod = 1;
            enemy.FuelCapacity = 10000000;
            enemy.Fuel = 10000000;
            enemy.TimeRemaining = 1e7f;
            enemy.TimeSpan = 1e7f;
            enemy.TextureName = "ships/squishian1";
            enemy.LoadRelativityContent();
            enemy.Position = new Vector2(-400, -150);
            G.AddHeavyObject(enemy);
            Debris behind = NewDebris(enemy.Position + new Vector2(8, 0));

            // fired as Ship.ShootInDirection fires
            Projectile shot = new Projectile();
            shot.OwnerGod = 0;
            shot.Position = enemy.Position - new Vector2(6, 0);
            shot.Velocity = new Vector2(40, 0);
            shot.Damage = 100;
            shot.LoadRelativityContent();
            G.AddProjectile(shot);
            f.Frames(30);

            Assert.Equal(900f, enemy.CurrentShield);
            Assert.Equal(0.0f, behind.FadeOutTime);
            for (Projectile p = G.ProjectileListHead; p != null; p = p.Next)
                Assert.NotSame(shot, p);
        }

        // ENGINE §2.5 CalculateProjectileDirection: the unit direction in which a shot at 40 meets a
        // target moving at Velocity * SpeedModifier; straight at it when no shot can catch it.
        [Fact]
        public void LeadingShotMeetsMovingTargetAndAimsStraightWhenItCannot()
        {
            StartTutorial();
            Vector2 from = new Vector2(-400, -150);
            Debris target = NewDebris(from + new Vector2(0, -60));
            target.Velocity = new Vector2(6, 0);

            Vector2 dir = RelativityGame.CalculateProjectileDirection(target, from, 40);
            Assert.Equal(1.0f, dir.Length(), 3);
            Vector2 d = target.Position - from, v = target.Velocity * target.SpeedModifier;
            float t = Vector2.Dot(d, dir) / (40 - Vector2.Dot(v, dir));
            Assert.True(t > 0);
            Assert.True(Vector2.Distance(d + v * t, dir * 40 * t) < 0.05f);

            // running away faster than a shot: aim straight at it
            target.Velocity = new Vector2(0, -20);
            Assert.True(Vector2.Distance(Vector2.Normalize(d), RelativityGame.CalculateProjectileDirection(target, from, 40)) < 0.001f);
        }

        // ENGINE §2.5 HUD: remaining times read m:ss, or h:mm:ss from an hour on, never negative; the
        // time gauge is the gauge's orange at gamma 1 and turns another colour at high speed.
        [Fact]
        public void TimeTextAndTimeGaugeColour()
        {
            Assert.Equal("1:05", RelativityGame.TimeToString(65.9f));
            Assert.Equal("2:03:04", RelativityGame.TimeToString(7384));
            Assert.Equal("0:00", RelativityGame.TimeToString(-5));

            Assert.Equal(new Color(255, 100, 0, 128), RelativityGame.GetTimeColourFromGamma(1));
            Assert.NotEqual(RelativityGame.GetTimeColourFromGamma(1), RelativityGame.GetTimeColourFromGamma(3));
        }
    }
}
