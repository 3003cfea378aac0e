/*
 * Owns all game audio: LoadContent fills the arrays of commentary clips, voice announcements,
 * sound effects and three music tracks, and the other methods play them with volumes scaled by the
 * player's option settings. Update must run every frame. It drains the voice queue, advances any
 * music fade and counts down the per-voice repeat timers. A music change is only recorded by
 * PlayBackground, and CheckBackgroundFade then fades the old track out, starts the new one and
 * fades it in. Callers set NearestBattle and then call UpdateBattleNoise to drive the looping
 * battle sound. SoundEffectExtensions.PlayInstance starts each held sound and returns its
 * instance.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Relativity
{
    public class SoundManager
    {
        #region Data
        /// <summary>
        /// Battle distance bands: closer than 20 plays at full volume, 20 to 100 fades linearly,
        /// and 100 or more is silent; at 60 the factor is (100 - 60) / 80 = 0.5.
        /// </summary>
        public const float BATTLE_FULL_RANGE = 20.0f;
        public const float BATTLE_OUTER_RANGE = 100.0f;

        /// <summary>
        /// Sizes the sfxs array; each SFX_ constant below is an index into it, so adding an effect
        /// means raising this count.
        /// </summary>
        public const int NUM_SFX = 14;
        public const int SFX_BATTLE = 0;
        public const int SFX_BOMB = 1;
        public const int SFX_DEFLASER = 2;
        public const int SFX_FANFARE = 3;
        public const int SFX_LASERHIT = 4;
        public const int SFX_NEGATIVE = 5;
        public const int SFX_PLANETEXPLOSION = 6;
        public const int SFX_POSITIVE = 7;
        public const int SFX_ENGINEFIRING = 8;
        public const int SFX_SHIPEXPLOSION = 9;
        public const int SFX_SHIPLASER = 10;
        public const int SFX_OPEN = 11;
        public const int SFX_CLOSE = 12;
        public const int SFX_SLOWDOWN = 13;

        /// <summary>
        /// Indexed by PlayIntro as idx - 1, so commentary numbers passed in are 1-based.
        /// </summary>
        private SoundEffect[] introduction;
        private SoundEffectInstance playingCommentry;
        /// <summary>
        /// PlayBackground and CheckBackgroundFade take 1-based track numbers (1 to 3) and subtract
        /// one to index this array.
        /// </summary>
        private SoundEffect[] background = new SoundEffect[3];
        private SoundEffectInstance playingBackground;
        private int playingBackIdx;
        /// <summary>
        /// Differs from playingBackIdx only while a switch is fading out the old track; making the
        /// two equal cancels the switch.
        /// </summary>
        private int requestedBackIdx;
        private float currFadetime;
        /// <summary>
        /// A value of -1 means no fade is running; while a fade runs, currFadetime counts down from
        /// this total.
        /// </summary>
        private float totalFadeTime;
        /// <summary>
        /// Target volume that the new track takes over once a pending switch completes.
        /// </summary>
        private float requestedVolume;
        private float playingVolume;
        /// <summary>
        /// Target for the gradual volume ramp in CheckBackgroundFade; -1 means no ramp is pending.
        /// </summary>
        private float changeVolume;

        public SoundEffect[] Sfxs
        {
            get
            {
                return sfxs;
            }
            set
            {
                this.sfxs = value;
            }
        }
        private SoundEffect[] sfxs = new SoundEffect[NUM_SFX];
        /// <summary>
        /// Distance to the closest battle as set by callers; the starting value of 10000 is far
        /// outside BATTLE_OUTER_RANGE, so the battle loop starts silent.
        /// </summary>
        private float nearestBattle;
        public float NearestBattle
        {
            get
            {
                return nearestBattle;
            }
            set
            {
                this.nearestBattle = value;
            }
        }
        /// <summary>
        /// Looping battle sound; null whenever it is not playing, which UpdateBattleNoise uses to
        /// decide between starting it and adjusting its volume.
        /// </summary>
        private SoundEffectInstance playingBattle;


        public const int NUM_VOICES = 13;
        public const int VOICE_UNAVAIL = 0;
        public const int VOICE_INVENTED = 1;
        public const int VOICE_BUILDING = 2;
        public const int VOICE_INVENTNEXT = 3;
        public const int VOICE_SQUISHIANSTAKEN = 4;
        public const int VOICE_UNDERATTACK = 5;
        public const int VOICE_WAVE = 6;
        public const int VOICE_TAKENOVER = 7;
        public const int VOICE_DESTROYED = 8;
        public const int VOICE_SETTLED = 9;
        public const int VOICE_SQUISHDESTROYED = 10;
        public const int VOICE_NOTENOUGH = 11;
        public const int VOICE_SHIPLAUNCHED = 12;

        /// <summary>
        /// At most three voices can wait at once; RequestVoice drops any request that arrives while
        /// the queue is full.
        /// </summary>
        public const int VOICE_QUEUE_LENGTH = 3;
        private SoundEffect[] voices = new SoundEffect[NUM_VOICES];
        /// <summary>
        /// Per-voice cooldown in seconds, applied when a voice is queued so the same announcement
        /// cannot be queued again too soon.
        /// </summary>
        private float[] voiceDelays = new float[NUM_VOICES];
        /// <summary>
        /// Remaining cooldown per voice; a negative value means the voice may be queued.
        /// </summary>
        private float[] voiceTimers = new float[NUM_VOICES];
        private int[] voiceQueue = new int[VOICE_QUEUE_LENGTH];
        private int voiceQueueLength;
        private SoundEffectInstance playingVoice;
        /// <summary>
        /// Seconds left before CheckVoiceQueue may start the next queued voice.
        /// </summary>
        private float voiceCountdown;
        #endregion

        #region Constructor
        /// <summary>
        /// Starts with no fade running, no volume ramp pending, music volume 0.6 and an empty voice
        /// queue; nothing is loaded until LoadContent runs.
        /// </summary>
        public SoundManager()
        {
            voiceQueueLength = 0;
            voiceCountdown = 0.0f;
            this.playingBackIdx = 0;
            this.requestedBackIdx = 0;
            this.currFadetime = -1.0f;
            this.totalFadeTime = -1.0f;
            this.playingVolume = 0.6f;
            this.requestedVolume = 0.6f;
            this.changeVolume = -1.0f;
            this.nearestBattle = 10000.0f;
            playingBattle = null;
        }
        #endregion

        #region Loading
        /// <summary>
        /// Must run before any play method, since every array is filled here from
        /// RelativityGame.TheGame.Content.
        /// </summary>
        public void LoadContent()
        {
            // Only the slots assigned below are loaded and the rest stay null, so PlayIntro must
            // be given only numbers whose idx - 1 is one of the loaded slots.
            introduction = new SoundEffect[91];
            introduction[0] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro01");
            introduction[1] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro02");
            introduction[2] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro03");
            introduction[3] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro04");
            introduction[4] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro05");
            introduction[5] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro06");
            introduction[6] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro07");
            introduction[7] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro08");
            introduction[8] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro09");
            introduction[9] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro10");
            introduction[10] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro11");
            introduction[11] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro12");
            introduction[12] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro13");
            introduction[13] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro14");
            introduction[18] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro19");
            introduction[19] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro20");
            introduction[20] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro21");
            introduction[21] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro22");
            introduction[22] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro23");
            introduction[23] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro24");
            introduction[24] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro25");
            introduction[25] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro26");
            introduction[26] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro27");
            introduction[27] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro28");
            introduction[28] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro29");
            introduction[34] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro35");
            introduction[35] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro36");
            introduction[39] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro40");
            introduction[40] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro41");
            introduction[41] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro42");
            introduction[42] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro43");
            introduction[44] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro45");
            introduction[49] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro50");
            introduction[50] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro51");
            introduction[51] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro52");
            introduction[59] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro60");
            introduction[60] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro61");
            introduction[61] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro62");
            introduction[65] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Preview1");
            introduction[66] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Preview2");
            introduction[68] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Preview4");
            introduction[69] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Preview5");
            introduction[70] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Preview6");
            introduction[71] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Preview7");
            introduction[73] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro140");
            introduction[74] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro150");
            introduction[75] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro160");
            introduction[76] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro170");
            introduction[77] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro180");
            introduction[78] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro190");
            introduction[79] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Intro140b");
            introduction[80] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level1");
            introduction[81] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level2");
            introduction[82] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level3");
            introduction[83] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level4");
            introduction[84] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level5");
            introduction[85] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level6");
            introduction[86] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level7");
            introduction[87] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level8");
            introduction[88] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level9");
            introduction[89] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Level10");
            introduction[90] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SingleMatch");

            voices[VOICE_UNAVAIL] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice0unavail");
            voices[VOICE_INVENTED] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice1invented");
            voices[VOICE_BUILDING] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice2building");
            voices[VOICE_INVENTNEXT] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice3inventnext");
            voices[VOICE_SQUISHIANSTAKEN] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice4squishianstaken");
            voices[VOICE_UNDERATTACK] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice5underattack");
            voices[VOICE_WAVE] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice6wave");
            voices[VOICE_TAKENOVER] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice7takenover");
            voices[VOICE_DESTROYED] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice8destroyed");
            voices[VOICE_SETTLED] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice9settled");
            voices[VOICE_SQUISHDESTROYED] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice10squishdestroyed");
            voices[VOICE_NOTENOUGH] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice11notenough");
            voices[VOICE_SHIPLAUNCHED] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Voices/voice12shiplaunch");
            // Cooldowns in seconds; for example VOICE_INVENTNEXT cannot be queued again for 120
            // seconds after it is queued.
            this.voiceDelays[VOICE_UNAVAIL] = 3.0f;
            this.voiceDelays[VOICE_INVENTED] = 4.0f;
            this.voiceDelays[VOICE_BUILDING] = 10.0f;
            this.voiceDelays[VOICE_INVENTNEXT] = 120.0f;
            this.voiceDelays[VOICE_SQUISHIANSTAKEN] = 10.0f;
            this.voiceDelays[VOICE_UNDERATTACK] = 100.0f;
            this.voiceDelays[VOICE_WAVE] = 100.0f;
            this.voiceDelays[VOICE_TAKENOVER] = 10.0f;
            this.voiceDelays[VOICE_DESTROYED] = 10.0f;
            this.voiceDelays[VOICE_SETTLED] = 8.0f;
            this.voiceDelays[VOICE_SQUISHDESTROYED] = 6.0f;
            this.voiceDelays[VOICE_NOTENOUGH] = 3.0f;
            this.voiceDelays[VOICE_SHIPLAUNCHED] = 20.0f;
            // Every voice starts available (timer -1) except VOICE_INVENTNEXT, which is given a
            // 120-second wait just after this loop.
            for (int i = 0; i < NUM_VOICES; i++)
                this.voiceTimers[i] = -1.0f;

            // Set up Invented timer.
            this.voiceTimers[VOICE_INVENTNEXT] = 120.0f;

            // Set up the SFX
            this.sfxs[SFX_BATTLE] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/battleonplanet");
            this.sfxs[SFX_BOMB] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/bomb");
            this.sfxs[SFX_DEFLASER] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/deflasershot");
            this.sfxs[SFX_FANFARE] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/fanfare");
            this.sfxs[SFX_LASERHIT] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/laserhit");
            this.sfxs[SFX_NEGATIVE] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/negative");
            this.sfxs[SFX_PLANETEXPLOSION] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/planetexp");
            this.sfxs[SFX_POSITIVE] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/positive");
            this.sfxs[SFX_ENGINEFIRING] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/shipenginefiring");
            this.sfxs[SFX_SHIPEXPLOSION] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/shipexp");
            this.sfxs[SFX_SHIPLASER] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/shiplaser");
            this.sfxs[SFX_OPEN] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/opendoor");
            this.sfxs[SFX_CLOSE] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/closing");
            this.sfxs[SFX_SLOWDOWN] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/SFX/slowdown");

            // Set up the background
            this.background[0] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/BackgroundMusic01");
            this.background[1] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/BackgroundMusic02");
            this.background[2] = RelativityGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/BackgroundMusic03");
        }
        #endregion

        #region Sound Related
        /// <summary>
        /// Scales the requested volume by the music option as (option - 1) / 10, so option 1 gives
        /// silence and option 11 gives full volume. With option 6 and vol 0.6, the target is 0.3.
        /// Only a real change is recorded, and CheckBackgroundFade then ramps toward it at 0.2 per
        /// second.
        /// </summary>
        public void ChangeVolume(float vol)
        {
            float scaler = ((float)(RelativityGame.Options[OptionsPopup.OPTION_MUSIC_VOLUME] - 1)) / 10.0f;
            vol *= scaler;
            if (this.playingVolume != vol)
                this.changeVolume = vol;
        }

        /// <summary>
        /// Fire-and-forget playback: the instance is not kept, and the volume is scaled by the SFX
        /// option in the same way as the music.
        /// </summary>
        public void PlaySFX(int effect, float vol)
        {
            float scaler = ((float)(RelativityGame.Options[OptionsPopup.OPTION_SFX_VOLUME] - 1)) / 10.0f;
            vol *= scaler;
            this.Sfxs[effect].Play(vol, 0.0f, 0.0f);
        }

        /// <summary>
        /// Null until the first PlayBackground call that runs while sound is on.
        /// </summary>
        public SoundEffectInstance PlayingBackground
        {
            get { return playingBackground; }
        }

        /// <summary>
        /// Takes a 1-based track number. The VOICE_INVENTNEXT timer is reset to 120 seconds before
        /// the SOUND_OFF check, so the reset happens even when sound is off.
        /// </summary>
        public void PlayBackground(int idx, float fadetime, float vol)
        {
            float scaler = ((float)(RelativityGame.Options[OptionsPopup.OPTION_MUSIC_VOLUME] - 1)) / 10.0f;
            vol *= scaler;

            this.voiceTimers[VOICE_INVENTNEXT] = 120.0f;
            if (RelativityGame.SOUND_OFF)
                return;

            if (this.playingBackground != null)
            {
                // If the same track is requested again, any pending switch is cancelled and the
                // volume is ramped back to vol instead of restarted.
                if (idx == this.playingBackIdx)
                {
                    // calls off a switch still fading out, at full volume again
                    this.requestedBackIdx = idx;
                    this.changeVolume = vol;
                    this.totalFadeTime = -1.0f;
                }
                else
                {
                    // A different track starts a fade-out of length fadetime, and
                    // CheckBackgroundFade performs the actual switch when it runs out.
                    this.totalFadeTime = fadetime;
                    this.currFadetime = fadetime;
                    this.requestedVolume = vol;
                    this.requestedBackIdx = idx;
                }
            }
            else
            {

                // The first track starts at once at its full scaled volume and loops, with no
                // fade.
                this.playingBackground = this.background[idx - 1].PlayInstance(vol, 0.0f, 0.0f, true);
                this.requestedBackIdx = idx;
                this.playingBackIdx = idx;
                this.playingVolume = vol;
                this.totalFadeTime = -1.0f;
            }
        }

        /// <summary>
        /// Clearing the reference after stopping lets PauseCommentry and ResumeCommentry do nothing
        /// until a new clip starts.
        /// </summary>
        public void StopCommentry()
        {
            if (this.playingCommentry != null)
            {
                this.playingCommentry.Stop();
                this.playingCommentry = null;
            }
        }

        public void PauseCommentry()
        {
            if (this.playingCommentry != null)
            {
                this.playingCommentry.Pause();
            }
        }

        public void ResumeCommentry()
        {
            if (this.playingCommentry != null)
            {
                this.playingCommentry.Resume();
            }
        }

        /// <summary>
        /// Any running clip is stopped before a new one starts. An idx below 1 only stops the
        /// current clip and keeps the reference. Speech volume uses the same (option - 1) / 10
        /// scaling.
        /// </summary>
        public void PlayIntro(int idx)
        {
            if (RelativityGame.SOUND_OFF)
                return;

            if (idx < 1)
            {
                if (this.playingCommentry != null)
                    this.playingCommentry.Stop();
                return;
            }
            if (this.playingCommentry != null)
                this.playingCommentry.Stop();
            float scaler = ((float)(RelativityGame.Options[OptionsPopup.OPTION_SPEECH_VOLUME] - 1)) / 10.0f;
            this.playingCommentry = this.introduction[idx - 1].PlayInstance(scaler, 0f, 0f, false);

            // If the invented popup is showing while the main screen is paused, the clip starts
            // paused and waits for ResumeCommentry.
            if ((RelativityGame.MainScreen.InventedPopup != null) && ((RelativityGame.MainScreen.Flags & RelativityScreen.Flag_Paused) != 0))
                this.playingCommentry.Pause();
        }

        /// <summary>
        /// Plays the head of the voice queue, then shifts the rest down. For example, a queue of
        /// [5, 8, 2] plays voice 5 and leaves [8, 2] with length 2. A five-second countdown then
        /// blocks the next voice, and it is counted down on later frames before anything else
        /// happens.
        /// </summary>
        public void CheckVoiceQueue(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (this.voiceCountdown > 0.0f)
            {
                this.voiceCountdown -= elapsedTime;
                return;
            }
            if (this.voiceQueueLength == 0)
                return;
            if (playingVoice != null)
            {
                playingVoice.Stop();
            }
            float scaler = ((float)(RelativityGame.Options[OptionsPopup.OPTION_SPEECH_VOLUME] - 1)) / 10.0f;
            // Voices play at 0.6 of the scaled speech volume, and any voice still sounding was
            // stopped just before.
            this.playingVoice = this.voices[this.voiceQueue[0]].PlayInstance(0.6f * scaler, 0f, 0f, false);
            this.voiceQueueLength--;
            this.voiceCountdown = 5.0f;
            for (int i = 0; i < this.voiceQueueLength; i++)
                this.voiceQueue[i] = this.voiceQueue[i + 1];
        }

        /// <summary>
        /// Works in one of three modes: fading out for a pending switch, fading in a new track, or
        /// ramping toward changeVolume. It only does the first when requestedBackIdx differs from
        /// playingBackIdx, and the second only when a fade is running.
        /// </summary>
        public void CheckBackgroundFade(GameTime gameTime)
        {
            if (RelativityGame.SOUND_OFF)
                return;

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (requestedBackIdx != playingBackIdx)
            {
                currFadetime -= elapsedTime;
                if (currFadetime < 0.0f)
                {
                    playingBackground.Stop();
                    // The new track starts almost silent and adopts the requested volume, then
                    // fades in over 2 seconds for track 1 or 0.5 seconds for any other track.
                    playingBackground = this.background[requestedBackIdx - 1].PlayInstance(0.00001f, 0, 0, true);
                    playingBackIdx = requestedBackIdx;
                    playingVolume = requestedVolume;
                    this.totalFadeTime = -1.0f;
                    // Clearing changeVolume keeps a leftover ramp from competing with the fade-in.
                    this.changeVolume = -1.0f;
                    if (requestedBackIdx == 1)
                        this.totalFadeTime = 2.0f;
                    else
                        this.totalFadeTime = 0.5f;
                    this.currFadetime = this.totalFadeTime;
                }
                else
                {
                    // Linear fade-out: with playingVolume 0.6, totalFadeTime 2 and 0.5 seconds
                    // left, the volume is 0.6 * 0.5 / 2 = 0.15.
                    playingBackground.Volume = this.playingVolume * this.currFadetime / this.totalFadeTime;
                }
            }
            else
            {
                if (totalFadeTime > 0.0f)
                {
                    currFadetime -= elapsedTime;
                    if (currFadetime < 0.0f)
                    {
                        playingBackground.Volume = this.playingVolume;
                        this.changeVolume = -1.0f;
                        this.totalFadeTime = -1.0f;
                    }
                    else
                    {
                        // Fade-in is the mirror of the fade-out: the volume rises from 0 to
                        // playingVolume as currFadetime falls, and it is set exactly to
                        // playingVolume when the time runs out.
                        playingBackground.Volume = this.playingVolume * (this.totalFadeTime - this.currFadetime) / this.totalFadeTime;
                    }
                }
                else
                {
                    if (changeVolume >= 0.0f)
                    {
                        float diff = this.changeVolume - this.playingVolume;
                        // The ramp moves 0.2 volume per second. At 60 frames per second, going
                        // from 0.3 to 0.6 takes about 90 steps of 0.0033, and the last step snaps
                        // exactly onto the target.
                        float scaled_fade = 0.2f * elapsedTime;
                        if ((diff < scaled_fade) && (diff > -scaled_fade))
                        {
                            this.playingVolume = this.changeVolume;
                            this.changeVolume = -1.0f;
                        }
                        else
                        {
                            if (diff < 0.0f)
                                diff = -scaled_fade;
                            else
                                diff = scaled_fade;
                            this.playingVolume += diff;
                        }
                        this.playingBackground.Volume = this.playingVolume;
                    }
                }
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// The voice queue runs before the music fade, and the cooldowns are counted down after
        /// both.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            CheckVoiceQueue(gameTime);
            CheckBackgroundFade(gameTime);
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < NUM_VOICES; i++)
            {
                // Only timers that are not negative are counted down, so each one ends just below
                // zero and stays there until RequestVoice sets it again.
                if (voiceTimers[i] >= 0.0f)
                    voiceTimers[i] -= elapsedTime;
            }
        }


        /// <summary>
        /// Volume falls into the bands set by BATTLE_FULL_RANGE and BATTLE_OUTER_RANGE, drops to 0
        /// while the main screen is paused, and is then scaled by the SFX option. The loop starts
        /// or is adjusted at 0.4 of that volume. At or below 0.01, which includes the -1 used for
        /// out-of-range battles, the loop is stopped and released.
        /// </summary>
        public void UpdateBattleNoise()
        {
            // Check whether the battle gets normal volume or something else
            float vol = -1.0f;
            if (nearestBattle < BATTLE_FULL_RANGE)
                vol = 1.0f;
            else if (nearestBattle < BATTLE_OUTER_RANGE)
                vol = (BATTLE_OUTER_RANGE - nearestBattle) / (BATTLE_OUTER_RANGE - BATTLE_FULL_RANGE);

            // If the main screen is not updating it, it gets no volume
            if ((RelativityGame.MainScreen.Flags & RelativityScreen.Flag_Paused) != 0)
                vol = 0.0f;
            vol *= ((float)(RelativityGame.Options[OptionsPopup.OPTION_SFX_VOLUME] - 1)) / 10.0f;
            
            if (vol > 0.01f) 
            {
                if (playingBattle == null)
                {
                    playingBattle = sfxs[SFX_BATTLE].PlayInstance(0.4f * vol, 0.0f, 0.0f, true);
                }
                else
                {
                    playingBattle.Volume = 0.4f * vol;
                }
            }
            else
            {
                if (playingBattle != null)
                {
                    playingBattle.Stop();
                    playingBattle = null;
                }
            }
        }

        #endregion

        #region Request Voice
        /// <summary>
        /// Request a voice sfx. If the voice flow control doesn't allow it, it may not sound.
        /// </summary>
        /// <param name="idx"></param>
        public void RequestVoice(int idx)
        {
            // Voices play only when a flow controller exists and allows them; VOICE_UNAVAIL skips
            // this check.
            bool bVoiceAllowed = RelativityGame.CurrentFlowController != null && RelativityGame.CurrentFlowController.ActionAllowed(FlowController.Action_PlayVoice, 1);
            // If we're allowed to ask for it.
            if (bVoiceAllowed || (idx == VOICE_UNAVAIL))
            {
                // A request is dropped without notice if its cooldown is still running or the
                // queue is full. The cooldown starts when a voice is queued, not when it plays.
                if ((voiceTimers[idx] < 0.0f) && (voiceQueueLength < VOICE_QUEUE_LENGTH))
                {
                    voiceQueue[voiceQueueLength] = idx;
                    voiceQueueLength++;
                    voiceTimers[idx] = voiceDelays[idx];
                }
                // The negative sound effect plays on every VOICE_UNAVAIL request, even when the
                // voice itself is dropped.
                if (idx == VOICE_UNAVAIL)
                    RelativityGame.SoundManager.PlaySFX (SoundManager.SFX_NEGATIVE, 0.1f);
            }

        }

        #endregion
    }

    // XNA 3.1's SoundEffect.Play returned the playing instance and could loop; this does the same.
    public static class SoundEffectExtensions
    {
        /// <summary>
        /// Creates a new instance on each call and sets its volume, pitch, pan and looping before
        /// starting it. The instance is returned so the caller can stop it, pause it or change its
        /// volume later.
        /// </summary>
        public static SoundEffectInstance PlayInstance(this SoundEffect e, float vol, float pitch, float pan, bool loop)
        {
            SoundEffectInstance instance = e.CreateInstance();
            instance.Volume = vol;
            instance.Pitch = pitch;
            instance.Pan = pan;
            instance.IsLooped = loop;
            instance.Play();
            return instance;
        }
    }
}
