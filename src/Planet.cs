/*
 * Models a planet that can be neutral, player-owned or Squishian-owned, and runs the siege of that
 * planet by ships in its attack list. A planet keeps two doubly linked ship lists: docked
 * defenders and queued attackers. Each frame, Update hands the planet to its owning god, emits
 * habitable particles, drives UpdateAttack, and drains population from waves, distance or
 * quick-play flags. UpdateAttack runs a repeating timer. Each expiry applies the outcome rolled in
 * the previous round, then rolls a ship duel or starts a population drain. When population drops
 * below zero, PopulationDestroyed hands the planet to the attackers' side or leaves it neutral.
 * Save and load write the same fields in the same order, and FixLinks later turns the stored star
 * index into a link.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
namespace Relativity
{
    public class Planet : Object
    {
        /// <summary>
        /// Bounds in seconds for the random length of a ship-versus-ship round; the *_POPATTACKS
        /// pair below bounds a round in which attackers drain the surface population.
        /// </summary>
        public const float MIN_TIME_BETWEEN_SHIPATTACKS = 5.0f;
        public const float MAX_TIME_BETWEEN_SHIPATTACKS = 10.0f;
        public const float MIN_TIME_BETWEEN_POPATTACKS = 10.0f;
        public const float MAX_TIME_BETWEEN_POPATTACKS = 20.0f;
        /// <summary>
        /// Values of ownerGod, also used as indexes into RelativityGame.Gods; any negative value
        /// counts as unowned.
        /// </summary>
        public const int GOD_NEUTRAL = -1, GOD_PLAYER = 0, GOD_SQUISHIANS = 1;
        public const float TEMPORARY_HAPPINESS_MIN = 0.0f;
        /// <summary>
        /// A planet farther than this from the body it orbits loses population every damage tick,
        /// just as it does under a high wave.
        /// </summary>
        public const float QUICK_WIN_RADIUS = 300.0f;

        /// <summary>
        /// Holds the population and buildings of an owned planet; it is null while the planet is
        /// neutral, and many methods below dereference it without checking.
        /// </summary>
        protected PlayerPlanet playerPlanet;
        /// <summary>
        /// Refers to the star by index after loading; FixLinks resolves that index into a live
        /// link.
        /// </summary>
        protected ObjectLink planetStar;
        private string name;
        protected float maxPopulation;
        public Ship DockedListHead
        {
            get { return dockedListHead; }
            set { dockedListHead = value; }
        }
        public Ship AttackListHead
        {
            get { return attackListHead; }
            set { attackListHead = value; }
        }
        /// <summary>
        /// Both lists are threaded through the same Ship.NextDocked and Ship.PreviousDocked fields,
        /// so a ship can sit in only one list at a time and must be removed from one before it is
        /// added to the other.
        /// </summary>
        protected Ship dockedListHead, dockedListTail, attackListHead, attackListTail;
        
        /// <summary>
        /// True once UpdateAttack has started a round; the outcome of that round is applied when
        /// attackTimer next expires.
        /// </summary>
        private bool bInAttack;
        /// <summary>
        /// The outcome is rolled when a round starts, not when it ends, so RenderBattleInfo can
        /// flash the losing icon during the last two seconds before the outcome is applied.
        /// </summary>
        private bool bAttackerWins;
        /// <summary>
        /// Population removed per second while a population round runs with no defender; it is zero
        /// during ship duels.
        /// </summary>
        private float popLossPerSec;
        /// <summary>
        /// Seconds left in the current round; a negative value makes the next UpdateAttack resolve
        /// the round and start a new one.
        /// </summary>
        private float attackTimer;
        /// <summary>
        /// Counts down to the next 0.5 second population-damage tick applied in Update.
        /// </summary>
        private float waveDamageTimer;
        /// <summary>
        /// The planet counts as easy to settle when this is at or below the player god's
        /// TerraformLevel.
        /// </summary>
        protected int habitableLevel;

        public ObjectLink PlanetStar
        {
            get { return planetStar; }
            set { planetStar = value; }
        }
        public PlayerPlanet PlayerPlanet
        {
            get { return playerPlanet; }
            set { playerPlanet = value; }
        }
        public Ship DockedListTail
        {
            get { return dockedListTail; }
            set { dockedListTail = value; }
        }
        public float MaxPopulation
        {
            get { return maxPopulation; }
            set { maxPopulation = value; }
        }
        public int HabitableLevel
        {
            get { return habitableLevel; }
            set { habitableLevel = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// attackTimer starts negative, so the first UpdateAttack after attackers arrive starts a
        /// round at once; because bInAttack is false, no earlier outcome is applied.
        /// </summary>
        public Planet() : base()
        {
            speedModifier = 1.0f;
            mass = 5.0f;
            Type = Object.ObjectType_Planet;
            maxPopulation = 10000.0f;
            name = RelativityGame.TheGame.NameGenerator.CreatePlanetName(RelativityGame.GeneralRandom);
            extraProjectileRadius = 1.0f;

            habitableLevel = 4;

            planetStar = new ObjectLink(null);

            dockedListHead = null;
            dockedListTail = null;
            attackListHead = null;
            attackListTail = null;

            bInAttack = false;
            bAttackerWins = false;

            popLossPerSec = 0.0f;

            attackTimer = -1.0f;

            waveDamageTimer = 0.0f;
        }

        ~Planet()
        {
            speedModifier = 1.0f;
        }

        /// <summary>
        /// Makes the planet player-owned: detaches it from any current god, creates fresh colony
        /// data, and registers it with the player god. Population starts at 80% of maxPopulation,
        /// e.g. 8000 with the default 10000.
        /// </summary>
        public void SetPlayerPlanet()
        {
            if (ownerGod >= 0)
            {
                RelativityGame.Gods[ownerGod].RemovePlanet(this);
            }

            ObjectFlags |= ObjFlag_Selectable;
            playerPlanet = new PlayerPlanet();
            playerPlanet.Owner = this;
            RelativityGame.Gods[GOD_PLAYER].AddPlanet(this);

            playerPlanet.RecalculateLevels();

            playerPlanet.Population = 0.8f * maxPopulation;
        }

        /// <summary>
        /// Fading ships out with Destroy(false) does not unlink them, so each loop also removes the
        /// head; that removal advances the head, which ends the loop once the list is empty.
        /// </summary>
        public override void Destroy(bool bAddParticles)
        {
            if (fadeOutTime > 0.0f) // Already destroying
                return;

            while (dockedListHead != null)
            {
                dockedListHead.Destroy(false);
                RemoveDockedShip(dockedListHead);
            }

            while (attackListHead != null)
            {
                attackListHead.Destroy(false);
                RemoveAttackShip(attackListHead);
            }

            if (ownerGod >= 0)
            {
                RelativityGame.Gods[ownerGod].RemovePlanet(this);

                if (ownerGod == GOD_PLAYER)
                {
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_DESTROYED);
                }
                else
                {
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_SQUISHDESTROYED);
                }
            }

            base.Destroy(bAddParticles);
        }
        /// <summary>
        /// Turns the planet neutral, clearing the camera focus and wheel menu if they point here.
        /// playerPlanet must be non-null on entry because its Owner is cleared.
        /// </summary>
        public void SetUninhabitedPlanet()
        {
            if (RelativityGame.MainScreen.LookAtObject.Object == this)
            {
                RelativityGame.MainScreen.LookAtObject = new ObjectLink(null);
                RelativityGame.MainScreen.CentralWheelMenu = null;

            }

            if (ownerGod >= 0)
            {
                RelativityGame.Gods[ownerGod].RemovePlanet(this);
            }

            ObjectFlags &= ~ObjFlag_Selectable;
            playerPlanet.Owner = null;
            playerPlanet = null;
            ownerGod = GOD_NEUTRAL;
        }

        /// <summary>
        /// Same as SetPlayerPlanet but for the Squishian god, with population at 90% of
        /// maxPopulation (9000 by default) and no RecalculateLevels call.
        /// </summary>
        public void SetSquishianPlanet()
        {
            if (ownerGod >= 0)
            {
                RelativityGame.Gods[ownerGod].RemovePlanet(this);
            }

            ObjectFlags |= ObjFlag_Selectable;
            playerPlanet = new PlayerPlanet();
            playerPlanet.Owner = this;
            RelativityGame.Gods[GOD_SQUISHIANS].AddPlanet(this);

            playerPlanet.Population = 0.9f * maxPopulation;
        }

        /// <summary>
        /// Owned planets take their god's colour. Unowned planets show solid blue when the player
        /// can already terraform them, and a faint translucent colour when they cannot.
        /// </summary>
        public override Color GetMapColor()
        {
            if (ownerGod >= 0) // Owned
            {
                return RelativityGame.Gods[ownerGod].MapColour; // Player colour
            }
            else // Unowned, not attackable yet
            {
                if (habitableLevel <= RelativityGame.Gods[GOD_PLAYER].TerraformLevel) // Easy
                {
                    return new Color(0, 100, 255, 255);
                }
                else
                {
                    return new Color(128, 128, 200, 80);
                }
            }
        }

        /// <summary>
        /// Writes one value per line; LoadObjectData must read the fields back in exactly this
        /// order.
        /// </summary>
        public override void SaveObjectData(StreamWriter sw)
        {
            base.SaveObjectData(sw);
            RelativityGame.Write(sw, name);
            RelativityGame.Write(sw, maxPopulation);
            RelativityGame.Write(sw, habitableLevel);
            RelativityGame.Write(sw, bInAttack);
            RelativityGame.Write(sw, bAttackerWins);
            RelativityGame.Write(sw, popLossPerSec);
            RelativityGame.Write(sw, attackTimer);
            // Each list is saved as a count followed by every ship's data, so the loader knows how
            // many ship records to read.
            int nShips = 0;
            Ship dockedShip = dockedListHead;
            while (dockedShip != null)
            {
                nShips++;
                dockedShip = dockedShip.NextDocked;
            }
            RelativityGame.Write(sw, nShips);
            dockedShip = dockedListHead;
            while (dockedShip != null)
            {
                dockedShip.SaveObjectData(sw);
                dockedShip = dockedShip.NextDocked;
            }

            nShips = 0;
            dockedShip = attackListHead;
            while (dockedShip != null)
            {
                nShips++;
                dockedShip = dockedShip.NextDocked;
            }
            RelativityGame.Write(sw, nShips);
            dockedShip = attackListHead;
            while (dockedShip != null)
            {
                dockedShip.SaveObjectData(sw);
                dockedShip = dockedShip.NextDocked;
            }

            // The 0 or 1 flag tells the loader whether colony data follows.
            if (playerPlanet == null)
            {
                RelativityGame.Write(sw, 0);
            }
            else
            {
                RelativityGame.Write(sw, 1);
                playerPlanet.SaveData(sw);
            }

            RelativityGame.Write(sw, planetStar.Index);
        }

        /// <summary>
        /// Mirrors SaveObjectData field for field. base.LoadObjectData runs first, so ownerGod is
        /// already restored when the ships are added and when the owner type is chosen below.
        /// </summary>
        public override void LoadObjectData(StreamReader sr)
        {
            base.LoadObjectData(sr);
            name = sr.ReadLine();
            string str = sr.ReadLine();
            maxPopulation = (float)(System.Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture));
            str = sr.ReadLine();
            habitableLevel = System.Convert.ToInt32(str);
            
            str = sr.ReadLine();
            bInAttack = System.Convert.ToBoolean(str);
            str = sr.ReadLine();
            bAttackerWins = System.Convert.ToBoolean(str);

            str = sr.ReadLine();
            popLossPerSec = (float)(System.Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture));
            str = sr.ReadLine();
            attackTimer = (float)(System.Convert.ToDouble(str, System.Globalization.CultureInfo.InvariantCulture));

            // The ships pass through AddDockedShip, which also restamps their OwnerGod with the
            // planet's ownerGod.
            int nShips;
            str = sr.ReadLine();
            nShips = System.Convert.ToInt32(str);
            for (int i = 0; i < nShips; i++)
            {
                Ship dockedShip = new Ship();
                dockedShip.LoadObjectData(sr);
                dockedShip.LoadRelativityContent();
                AddDockedShip(dockedShip);
            }

            // playerPlanet is assigned only further down, so on a newly constructed planet
            // AddAttackShip skips its happiness penalty and its voice line here.
            str = sr.ReadLine();
            nShips = System.Convert.ToInt32(str);
            for (int i = 0; i < nShips; i++)
            {

                Ship dockedShip = new Ship();
                dockedShip.LoadObjectData(sr);
                dockedShip.LoadRelativityContent();
                AddAttackShip(dockedShip);
            }

            // SetSquishianPlanet or SetPlayerPlanet rebuilds the colony and registers it with the
            // right god, and LoadData then overwrites the starting population those methods set.
            str = sr.ReadLine();
            int hasPlayerPlanet = System.Convert.ToInt32(str);
            if (hasPlayerPlanet == 1)
            {
                if (ownerGod == GOD_SQUISHIANS)
                {
                    SetSquishianPlanet();
                }
                else
                {
                    SetPlayerPlanet();
                }
                playerPlanet.LoadData(sr);
            }

            str = sr.ReadLine();
            planetStar.Index = System.Convert.ToInt32(str);
        }

        /// <summary>
        /// Runs after every object has loaded, so the star index can be resolved; the planet then
        /// registers itself with that star.
        /// </summary>
        public override void FixLinks()
        {
            planetStar.FixLink();
            if (planetStar.AsStar() != null)
                planetStar.AsStar().AddPlanet(this);
            base.FixLinks();
        }

        /// <summary>
        /// Counts only player-type ships that are not fading out, so dying ships and other ship
        /// types are skipped.
        /// </summary>
        public int CountDockedShips()
        {
            int result = 0;

            Ship cursor = dockedListHead;
            while (cursor != null)
            {
                if ((cursor.FadeOutTime <= 0.0f) && (cursor.ShipType == Ship.ShipType_PlayerShip))
                {
                    result++;
                }
                cursor = cursor.NextDocked;
            }

            return result;
        }
        /// <summary>
        /// Appends to the tail of the docked list, then ties the ship to this planet and stamps the
        /// planet's owner on it.
        /// </summary>
        public void AddDockedShip(Ship newobj)
        {
            if (dockedListHead == null)
            {
                dockedListHead = newobj;
                dockedListTail = newobj;
            }
            else
            {
                dockedListTail.NextDocked = newobj;
                newobj.PreviousDocked = dockedListTail;
                dockedListTail = newobj;
            }

            newobj.DockedWith = this;
            newobj.OwnerGod = ownerGod;

            newobj.CreateInfoString();
        }
        /// <summary>
        /// Each end pointer is moved before the ship's own links are cleared, because
        /// Ship.NextDocked and Ship.PreviousDocked are still needed to splice the neighbours
        /// together.
        /// </summary>
        public void RemoveDockedShip(Ship Ship)
        {
            if (dockedListHead == Ship) dockedListHead = Ship.NextDocked;
            if (dockedListTail == Ship) dockedListTail = Ship.PreviousDocked;

            if (Ship.NextDocked != null)
                Ship.NextDocked.PreviousDocked = Ship.PreviousDocked;

            if (Ship.PreviousDocked != null)
                Ship.PreviousDocked.NextDocked = Ship.NextDocked;

            Ship.PreviousDocked = null;
            Ship.NextDocked = null;

            Ship.DockedWith = null;
        }

        /// <summary>
        /// Appends to the attack list but leaves DockedWith and OwnerGod unchanged, unlike
        /// AddDockedShip.
        /// </summary>
        public void AddAttackShip(Ship newobj)
        {
            if (attackListHead == null)
            {
                attackListHead = newobj;
                attackListTail = newobj;
            }
            else
            {
                attackListTail.NextDocked = newobj;
                newobj.PreviousDocked = attackListTail;
                attackListTail = newobj;
            }

            if (ownerGod == GOD_PLAYER && playerPlanet != null)
            {
                // Happiness drops by 80 only when it is above 80, so this never takes it below
                // zero: 100 becomes 20, while 70 stays at 70.
                if (playerPlanet.TemporaryHappiness > TEMPORARY_HAPPINESS_MIN + 80.0f)
                    playerPlanet.TemporaryHappiness -= 80;

                RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_UNDERATTACK);
            }
        }
        /// <summary>
        /// Same unlinking as RemoveDockedShip, applied to the attack list's head and tail.
        /// </summary>
        public void RemoveAttackShip(Ship Ship)
        {
            if (attackListHead == Ship) attackListHead = Ship.NextDocked;
            if (attackListTail == Ship) attackListTail = Ship.PreviousDocked;

            if (Ship.NextDocked != null)
                Ship.NextDocked.PreviousDocked = Ship.PreviousDocked;

            if (Ship.PreviousDocked != null)
                Ship.PreviousDocked.NextDocked = Ship.NextDocked;

            Ship.PreviousDocked = null;
            Ship.NextDocked = null;

            Ship.DockedWith = null;
        }

        /// <summary>
        /// Starts a one-second round that drains twice the lead attacker's maximum population take.
        /// For example, a take of 300 gives popLossPerSec = 600 / 1 = 600. It assumes the attack
        /// list is not empty.
        /// </summary>
        public void RemovedLastDefender()
        {
            float popToTakeOut = attackListHead.GetMaxPopulationToTakeOut();

            attackTimer = 1.0f;
            
            popToTakeOut *= 2.0f;

            popLossPerSec = popToTakeOut / attackTimer;
            bAttackerWins = false;
        }

        /// <summary>
        /// Called once population has gone below zero. The colony is dropped, the docked ships are
        /// destroyed, and then any attackers claim the planet for their side.
        /// </summary>
        public void PopulationDestroyed()
        {
            bInAttack = false;

            // The "destroyed" voice plays only when no attacker is present; a capture plays its
            // own voice further down.
            if (attackListHead == null)
            {
                if (ownerGod == GOD_PLAYER)
                {
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_DESTROYED);
                }
                else if (ownerGod == GOD_SQUISHIANS)
                {
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_SQUISHDESTROYED);
                }
            }

            // This clears playerPlanet and sets ownerGod to neutral, so each capture branch below
            // rebuilds the colony from nothing.
            SetUninhabitedPlanet();

            while (dockedListHead != null)
            {
                dockedListHead.Destroy(false);
                RemoveDockedShip(dockedListHead);
            }

            if (attackListHead != null)
            {

                if (attackListHead.OwnerGod == GOD_PLAYER)
                {
                    RelativityGame.CurrentFlowController.PlanetSettled(this, attackListHead);
                    SetPlayerPlanet();
                    playerPlanet.Population = 0;

                    // Each player attacker adds 100 population and becomes a docked ship, so three
                    // ships leave 300 colonists. It must be removed from the attack list first
                    // because both lists share the same link fields.
                    while (attackListHead != null)
                    {
                        playerPlanet.Population += 100;
                        Ship s = attackListHead;
                        RemoveAttackShip(s);
                        AddDockedShip(s);
                    }

                    RelativityGame.Gods[GOD_PLAYER].AddTempHappinessAllPlanets(200.0f, 300.0f);
                    RelativityGame.Gods[GOD_SQUISHIANS].AddTempHappinessAllPlanets(-200.0f, 300.0f);
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_SQUISHIANSTAKEN);
                    return;
                }
                else if (attackListHead.OwnerGod == GOD_SQUISHIANS)
                {
                    SetSquishianPlanet();
                    playerPlanet.Population = 1;

                    // Each Squishian attacker's CurrentShield adds to a base of 1 population.
                    // These ships are only unlinked, not moved into the docked list.
                    while (attackListHead != null)
                    {
                        playerPlanet.Population += attackListHead.CurrentShield;
                        RemoveAttackShip(attackListHead);
                    }

                    RelativityGame.Gods[GOD_PLAYER].AddTempHappinessAllPlanets(-200.0f, 300.0f);
                    RelativityGame.Gods[GOD_SQUISHIANS].AddTempHappinessAllPlanets(200.0f, 300.0f);
                    RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_TAKENOVER);
                    
                    return;
                }
            }
        }
        /// <summary>
        /// Runs only while the planet is owned and under attack. The camera distance is reported so
        /// the sound manager can track the nearest battle.
        /// </summary>
        public void UpdateAttack(GameTime gameTime)
        {
            if (playerPlanet == null) return;
            if (attackListHead == null) return;

            // The point is 15 units from the planet centre along the world Z axis (the planet's
            // Y), in the XZ ground plane.
            Vector3 orgPos = new Vector3(Position.X, 0, Position.Y + 15.0f);

            Vector3 distVec = RelativityGame.Camera.CameraLookAt - orgPos;
            float distToCenter = distVec.Length();

            if (distToCenter < RelativityGame.SoundManager.NearestBattle)
            {
                RelativityGame.SoundManager.NearestBattle = distToCenter;
            }

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // When the timer expires, the outcome of the running round is applied and a new round
            // starts; otherwise the countdown branch drains population.
            attackTimer -= elapsed;

            // Resolve winner
            if (attackTimer < 0.0f)
            {
                if (bInAttack)
                {
                    // Docked waves, bombs and wormholes are not treated as defenders; the first
                    // docked ship of any other type fights.
                    Ship defender = dockedListHead;
                    
                    while (defender != null &&
                        (defender.ShipType == Ship.ShipType_Wave ||
                        defender.ShipType == Ship.ShipType_Bomb ||
                        defender.ShipType == Ship.ShipType_Wormhole))
                    {
                        defender = defender.NextDocked;
                    }

                    // If the defence won, the lead attacker is taken off the list. This also
                    // happens at the end of every population round, because bAttackerWins is false
                    // during those rounds.
                    if (!bAttackerWins)
                    {
                        RelativityGame.CurrentFlowController.ShipDestroyed(attackListHead);
                        RemoveAttackShip(attackListHead);

                        if (attackListHead == null) // All my ships defeated!
                        {
                            bInAttack = false;
                            return;
                        }
                    }
                    else // Enemy commander defeated!
                    {
                        // If the attacker won but the defender has already gone, nothing is
                        // removed.
                        if (defender != null)
                        {
                            RelativityGame.CurrentFlowController.ShipDestroyed(defender);
                            RemoveDockedShip(defender);
                            defender.Destroy(false);
                        }
                    }
                }

                // The defender is looked up again because the previous step may have removed the
                // old one.
                Ship nondefender = dockedListHead;

                while (nondefender != null &&
                    (nondefender.ShipType == Ship.ShipType_Wave ||
                    nondefender.ShipType == Ship.ShipType_Bomb ||
                    nondefender.ShipType == Ship.ShipType_Wormhole))
                {
                    nondefender = nondefender.NextDocked;
                }

                if (nondefender != null) // Combat to resolve...
                {

                    float myStrength = attackListHead.GetShipCombatScore();
                    float enemyStrength = nondefender.GetShipCombatScore();
                    // checkVal is uniform in [0, my + enemy), so the attacker wins with
                    // probability my / (my + enemy); for example, scores of 30 against 10 give a
                    // 75% chance.
                    float checkVal = ((float)RelativityGame.GeneralRandom.NextDouble()) * (myStrength + enemyStrength);
                    if (checkVal < myStrength)
                    {
                        // My commander Wins
                        bAttackerWins = true;
                    }
                    else
                    {
                        // Enemy commander Wins
                        bAttackerWins = false;
                    }

                    popLossPerSec = 0;

                    attackTimer = RelativityGame.GetRandFloat(MIN_TIME_BETWEEN_SHIPATTACKS, MAX_TIME_BETWEEN_SHIPATTACKS);
                }
                else
                {
                    // With no defender left, the attackers drain the surface population instead of
                    // fighting a duel.
                    bAttackerWins = false;

                    float popToTakeOut = attackListHead.GetMaxPopulationToTakeOut();

                    // variance falls in [0.5, 1.5), so the drain is scaled to between half and one
                    // and a half times the lead attacker's maximum.
                    float variance = 0.5f + ((float)RelativityGame.GeneralRandom.NextDouble());

                    attackTimer = RelativityGame.GetRandFloat(MIN_TIME_BETWEEN_POPATTACKS, MAX_TIME_BETWEEN_POPATTACKS);

                    popToTakeOut *= variance;

                    // Buildings
                    if ((playerPlanet.BuildFlags[2] & PlayerPlanet.BuildFlags_Built)!=0)
                    {
                        // A built structure at BuildFlags index 2 cuts the drain by 40%.
                        popToTakeOut *= 0.6f;
                    }

                    float hap = playerPlanet.GetHappinessAdjust();
                    popToTakeOut /= hap;
                    // The total drain is spread across the round. For example, a take of 600 with
                    // variance 1.0 and the building present gives 360; with a happiness adjustment
                    // of 1.2 that becomes 300, and over a 15 second round that is 20 per second.
                    popLossPerSec = popToTakeOut / attackTimer;
                 }

                bInAttack = true;
            }
            else// Count down...
            {
                // If bInAttack and no nondefenders in dockedListHead - defenders should be dead...

                Ship nondefender = dockedListHead;

                // The countdown branch finds the defender the same way as above; population drains
                // only when none is left.
                while (nondefender != null &&
                    (nondefender.ShipType == Ship.ShipType_Wave ||
                    nondefender.ShipType == Ship.ShipType_Bomb ||
                    nondefender.ShipType == Ship.ShipType_Wormhole))
                {
                    nondefender = nondefender.NextDocked;
                }

                if (bInAttack)
                {
                    if (nondefender == null)
                    {
                        playerPlanet.Population -= elapsed * popLossPerSec;

                        if (playerPlanet.Population < 0)
                        {
                            // Yep we have over-run you sir

                            PopulationDestroyed();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Runs the planet's share of each frame: ownership upkeep or habitable particles, the
        /// siege, environmental damage, and autopilot checks for docked ships.
        /// </summary>
        public override void Update(Object objectListHead, GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;


            if (ownerGod >= 0)
            {
                RelativityGame.Gods[ownerGod].UpdatePlanet(this, gameTime);
            }
            else
            {
                if (habitableLevel <= RelativityGame.Gods[GOD_PLAYER].TerraformLevel)
                {
                    Vector2 minPos = RelativityGame.MainScreen.DrawMin();
                    Vector2 maxPos = RelativityGame.MainScreen.DrawMax();
                    if (position.X > minPos.X && position.X < maxPos.X
                        && position.Y > minPos.Y && position.Y < maxPos.Y)
                    {
                        // The particle timer accumulates time and emits one particle per
                        // habitableParticleRate. With a rate of 0.1 and 0.25 s elapsed from zero,
                        // it emits three particles and ends at -0.05, carrying that remainder into
                        // the next frame.
                        habitableParticleTimer += elapsed;
                        while (habitableParticleTimer > 0)
                        {
                            Vector3 vel = new Vector3(Velocity.X * speedModifier, 0, Velocity.Y * speedModifier);
                            // Particules!
                            RelativityGame.HabitableParticles.AddParticle(RandomPointOnCircle(), vel);
                            habitableParticleTimer -= habitableParticleRate;
                        }
                    }
                }
            }

            if (attackListHead != null)
            {
                UpdateAttack(gameTime);
            }
            
            float dist = 0;
            if (orbits.Object != null)
            {
                Vector2 distVec1 = orbits.Object.Position - position;
                dist = distVec1.Length();
            }

            // Damage applies when the wave is higher than 0.5, when the planet has drifted beyond
            // QUICK_WIN_RADIUS, or when a quick-play flag targets its owner.
            if (waveHeight > 0.5f || dist > QUICK_WIN_RADIUS || 
                (RelativityGame.QUICK_WIN && ownerGod==GOD_SQUISHIANS) ||
                (RelativityGame.QUICK_DEATH && ownerGod==GOD_PLAYER))
            {
                if (playerPlanet != null)
                {
					if (waveDamageTimer > 0)
					{
						waveDamageTimer-=elapsed;
					}
					else
					{
						// Damage is dealt in 0.5 second ticks, and the countdown above spaces them
						// out.
						waveDamageTimer = 0.5f;
						float oldPopulation = playerPlanet.Population;
						// A wave takes (height - 0.5) * 40 per tick; for example, a height of 2.0
						// takes 60, which is 120 per second. Without a wave, each tick takes a
						// flat 40.
						if (waveHeight > 0.5f)
						{
							playerPlanet.Population -= (waveHeight - 0.5f) * 40.0f;
						}
                        else
                        {
                            playerPlanet.Population -= 40.0f;
                        }

                        if (RelativityGame.QUICK_WIN && ownerGod == GOD_SQUISHIANS)
                        {
                            playerPlanet.Population -= 200.0f;
                        }

                        if (RelativityGame.QUICK_DEATH && ownerGod == GOD_PLAYER)
                        {
                            playerPlanet.Population -= 5.0f;
                        }
						
						PopulationChangePopup pop1 = new PopulationChangePopup(this, new Vector2(-20.0f, -60.0f), oldPopulation, playerPlanet.Population, 0.5f);
						RelativityGame.MainScreen.AddPopup(pop1);

						// PopulationDestroyed may set playerPlanet to null, which is why the lines
						// after it read only ownerGod and waveHeight.
						if (playerPlanet.Population < 0)
						{
							PopulationDestroyed();
						}

						if (ownerGod ==  GOD_PLAYER && waveHeight > 5.0f)
						{
							// You planet was destroyed
							RelativityGame.SoundManager.RequestVoice(SoundManager.VOICE_WAVE);
						}
					}
                }
            }

            // Each docked ship gets a chance to launch on autopilot every frame.
            if (dockedListHead != null)
            {
                Ship s = dockedListHead;
                while (s != null)
                {
                    s.CheckForAutoPilotLaunch();
                    s = s.NextDocked;
                }
            }

            base.Update(objectListHead, gameTime);

            // Checked again after base.Update because the planet may have lost its owner earlier
            // in this frame.
            if (playerPlanet != null)
            {
                playerPlanet.UpdateAutoDefences(gameTime);
            }
        }

        /// <summary>
        /// Draws the battle overlay at the planet's screen position: a defender icon or the
        /// population number, plus the lead attacker's icon. It returns early when the planet is
        /// unowned or has no attackers.
        /// </summary>
        public void RenderBattleInfo()
        {
            if (playerPlanet == null) return;

            if (attackListHead == null) return;
            
            Vector3 worldPos = new Vector3(Position.X, Height, Position.Y);

            Vector3 vec = RelativityGame.Device.Viewport.Project(worldPos,
                RelativityGame.Camera.CameraProjectionMatrix,
                RelativityGame.Camera.CameraViewMatrix, Matrix.Identity);

            SpriteEffects effects = 0;

            // Draw defender if any, else, draw surface population
            Ship defender = dockedListHead;

            while (defender != null &&
                (defender.ShipType == Ship.ShipType_Wave ||
                defender.ShipType == Ship.ShipType_Bomb ||
                defender.ShipType == Ship.ShipType_Wormhole))
            {
                defender = defender.NextDocked;
            }

            // With no defender left, the remaining population is shown as a number in the planet's
            // map colour.
            if (defender == null)
            {
                Vector2 offset = new Vector2(10, -90);

                Vector2 position = new Vector2();
                position.X = (int)(vec.X + offset.X);
                position.Y = (int)(vec.Y + offset.Y);

                string lbl = ""+(int)(playerPlanet.Population);
                Vector2 origin = new Vector2(0, 0);
                RelativityGame.MainScreen.Batch.DrawString(RelativityGame.FontVedana14, lbl, position, GetMapColor(), 0, origin, 1, effects, 0.5f);
            }
            else
            {
                Vector2 offset = new Vector2(10, -55);
                Rectangle rect = new Rectangle((int)(vec.X + offset.X), (int)(vec.Y + offset.Y), 50, 50);

                if (attackTimer < 2.0f && bInAttack && bAttackerWins)
                {
                    // Over the last two seconds the flash rises and falls in a triangle: a timer
                    // of 1.5 gives 0.5, 1.0 gives the peak of 1, 0.5 gives 0.5, and 0 gives 0.
                    float alpha = 2.0f - attackTimer;
                    if (alpha > 1.0f) alpha = 2.0f - alpha;
                    if (alpha > 1.0f) alpha = 1.0f;
                    if (alpha < 0.0f) alpha = 0.0f;

                    byte red = (byte)(255.0f * alpha);
                    byte trans = 100;
                    // For the last second the losing ship's icon fades from its usual alpha of 100
                    // down to 0 along with the flash.
                    if (attackTimer<1.0f)
                        trans = (byte)(100.0f*alpha);
                    
                    RelativityGame.MainScreen.Batch.Draw(RelativityGame.DotImage, rect, null,
                        new Color((byte)255, (byte)0, (byte)0, red), MathHelper.ToRadians(-90),
                        new Vector2(0, 0), effects, 0);

                    RelativityGame.MainScreen.Batch.Draw(defender.Texture, rect, null,
                        new Color((byte)255, (byte)255, (byte)255, trans), MathHelper.ToRadians(-90),
                        new Vector2(0, 0), effects, 0);
                }
                else
                {
                    RelativityGame.MainScreen.Batch.Draw(defender.Texture, rect, null,
                        new Color((byte)255, (byte)255, (byte)255, (byte)100), MathHelper.ToRadians(-90),
                        new Vector2(0, 0), effects, 0);
                }
            }

            Vector2 offset2 = new Vector2(-15, -105);
            Rectangle rect2 = new Rectangle((int)(vec.X + offset2.X), (int)(vec.Y + offset2.Y), 50, 50);
            Ship attacker = attackListHead;

            // The attacker flashes and fades when the defence is due to win. Its icon is rotated
            // 90 degrees, while the defender's is rotated -90 degrees, so the two face each other.
            if (attackTimer < 2.0f && bInAttack && !bAttackerWins)
            {
                float alpha = 2.0f - attackTimer;
                if (alpha > 1.0f) alpha = 2.0f - alpha;
                if (alpha > 1.0f) alpha = 1.0f;
                if (alpha < 0.0f) alpha = 0.0f;

                byte red = (byte)(255.0f * alpha);

                byte trans = 100;
                if (attackTimer<1.0f)
                    trans = (byte)(100.0f*alpha);

                RelativityGame.MainScreen.Batch.Draw(RelativityGame.DotImage, rect2, null,
                    new Color((byte)255, (byte)0, (byte)0, red), MathHelper.ToRadians(90),
                    new Vector2(0, 0), effects, 0);

                RelativityGame.MainScreen.Batch.Draw(attacker.Texture, rect2, null,
                    new Color((byte)255, (byte)255, (byte)255, trans), MathHelper.ToRadians(90),
                    new Vector2(0, 0), effects, 0);
            }
            else
            {
                RelativityGame.MainScreen.Batch.Draw(attacker.Texture, rect2, null,
                    new Color((byte)255, (byte)255, (byte)255, (byte)100), MathHelper.ToRadians(90), 
                    new Vector2(0, 0), effects, 0);
            }
            
        }

        /// <summary>
        /// The ownership flag and the battle overlay are drawn after the base planet.
        /// </summary>
        public override void Render()
        {
            base.Render();

            if (ownerGod >= 0)
            {
                RenderFlag(RelativityGame.Gods[ownerGod].FlagColour);
            }

            if (attackListHead != null)
            {
                RenderBattleInfo();
            }
        }
    }
}
