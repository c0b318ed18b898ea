/*
 * Plays match sound through a pool of eight one-shot voices, plus looping music and ambience
 * sources and one crowd source, all added to this GameObject by Initialize. Match code reports
 * phase and score through SetMatchState and sends events through Play. Update eases ambience and
 * music volumes toward targets built from that state and from a timed crowd lift that goal and end
 * events start. Nothing plays until SetArenaActive(true), and all timing uses unscaled time, so
 * fades and cooldowns keep running while the time scale is zero.
 */
using UnityEngine;

namespace RalbeLor
{
    public sealed class CircuitAudio : MonoBehaviour
    {
        private const int VoiceCount = 8;
        private readonly AudioSource[] voices = new AudioSource[VoiceCount];
        /// <summary>
        /// These arrays run parallel to voices and hold the priority of the clip each voice last
        /// started and the unscaled time when that clip ends. A voice counts as free once the
        /// current time reaches its busyUntil entry.
        /// </summary>
        private readonly int[] priorities = new int[VoiceCount];
        private readonly float[] busyUntil = new float[VoiceCount];
        /// <summary>
        /// Holds one cooldown timestamp per event kind, indexed by the kind's integer value, so
        /// every kind Play handles must cast to 0 through 16. The slots are seeded with -100 so the
        /// first event of each kind passes its cooldown.
        /// </summary>
        private readonly float[] lastPlayed = new float[17];
        private AudioSource music;
        private AudioSource ambience;
        private AudioSource crowd;
        private AudioClip[] clips;
        private AudioClip crowdGoal;
        private AudioClip crowdTackle;
        private AudioClip crowdEnd;
        private int throwVariation;
        private int tackleVariation;
        private float lastCrowd = -100f;
        private float ambienceTarget = 0.45f;
        private float crowdLiftUntil;
        private bool arenaActive;
        private bool lead;
        private bool closing;
        private bool finished;

        public void Initialize()
        {
            // Music is assigned only here, so a second call returns before adding duplicate
            // AudioSources.
            if (music != null) return;
            string[] names =
            {
                "throw_a", "throw_b", "catch", "bounce", "tackle_a", "tackle_b", "goal", "star",
                "multiplier", "warp", "charge", "injury", "kickoff", "end"
            };
            // Play's numeric clip indices refer to this order; for example, 6 is the goal clip and
            // 13 the end clip. A clip that fails to load stays null, and Play then skips the
            // events mapped to it.
            clips = new AudioClip[names.Length];
            for (int i = 0; i < names.Length; i++)
                clips[i] = Resources.Load<AudioClip>("Audio/" + names[i]);
            for (int i = 0; i < lastPlayed.Length; i++) lastPlayed[i] = -100f;
            for (int i = 0; i < VoiceCount; i++)
            {
                voices[i] = gameObject.AddComponent<AudioSource>();
                voices[i].playOnAwake = false;
                voices[i].spatialBlend = 0f;
            }
            music = gameObject.AddComponent<AudioSource>();
            music.playOnAwake = false;
            music.loop = true;
            music.volume = 0.11f;
            music.clip = Resources.Load<AudioClip>("Audio/music");
            if (music.clip != null) music.Play();
            ambience = gameObject.AddComponent<AudioSource>();
            ambience.playOnAwake = false;
            ambience.loop = true;
            ambience.volume = 0f;
            ambience.clip = Resources.Load<AudioClip>("Audio/ambience");
            if (ambience.clip != null) ambience.Play();
            crowdGoal = Resources.Load<AudioClip>("Audio/crowd_goal");
            crowdTackle = Resources.Load<AudioClip>("Audio/crowd_tackle");
            crowdEnd = Resources.Load<AudioClip>("Audio/crowd_end");
            crowd = gameObject.AddComponent<AudioSource>();
            crowd.playOnAwake = false;
            crowd.spatialBlend = 0f;
        }

        public void SetMusic(bool enabled)
        {
            if (music != null) music.mute = !enabled;
        }

        public void SetMatchState(MatchPhase phase, float remainingSeconds, int scoreBlue, int scoreAmber)
        {
            // Any score difference counts, whichever side leads.
            lead = scoreBlue != scoreAmber;
            closing = phase == MatchPhase.Playing && remainingSeconds < 25f;
            finished = phase == MatchPhase.Finished;
        }

        public void SetArenaActive(bool active)
        {
            // A repeated call with the same value does nothing. Deactivation touches the voices
            // and the crowd source, so Initialize must have run before the arena is switched off
            // after being on.
            if (arenaActive == active) return;
            arenaActive = active;
            if (!active)
            {
                for (int i = 0; i < VoiceCount; i++)
                {
                    voices[i].Stop();
                    // Zeroing priorities and end times frees every voice for the first Play after
                    // reactivation.
                    priorities[i] = 0;
                    busyUntil[i] = 0f;
                }
                crowd.Stop();
                crowdLiftUntil = 0f;
            }
        }

        private void Update()
        {
            if (ambience == null) return;
            // A finished match outranks the closing phase, the closing phase outranks a lead, and
            // an inactive arena forces silence. A tied match with 20 seconds left targets 0.51.
            ambienceTarget = !arenaActive ? 0f : finished ? 0.53f : closing ? 0.51f : lead ? 0.49f : 0.45f;
            if (arenaActive && Time.unscaledTime < crowdLiftUntil) ambienceTarget += 0.055f;
            // Ambience falls at 0.8 per second but rises at only 0.2 per second. The 0.055 crowd
            // lift from 0.45 takes about 0.28 seconds, and a drop from 0.45 to silence takes about
            // 0.56 seconds.
            float attack = ambienceTarget < ambience.volume ? 0.8f : 0.2f;
            ambience.volume = Mathf.MoveTowards(ambience.volume, ambienceTarget, Time.unscaledDeltaTime * attack);
            if (music != null)
            {
                // During a crowd lift the music ducks to half its normal 0.11; at 0.06 per second
                // the dip takes about 0.9 seconds.
                float target = arenaActive && Time.unscaledTime < crowdLiftUntil ? 0.055f : 0.11f;
                music.volume = Mathf.MoveTowards(music.volume, target, Time.unscaledDeltaTime * 0.06f);
            }
        }

        public void Play(MatchEvent evt)
        {
            if (!arenaActive || clips == null) return;
            int clip;
            int priority;
            float volume;
            float cooldown;
            switch (evt.Kind)
            {
                // The throw and tackle counters advance on every event, including events the
                // cooldown later drops. Alternation between the two clips therefore follows events
                // received, not sounds played.
                case MatchEventKind.Throw: clip = (throwVariation++ & 1) == 0 ? 0 : 1; priority = 2; volume = 0.16f; cooldown = 0.24f; break;
                case MatchEventKind.Catch: clip = 2; priority = 3; volume = 0.20f; cooldown = 0.23f; break;
                case MatchEventKind.Bounce: clip = 3; priority = 1; volume = 0.12f; cooldown = 0.42f; break;
                case MatchEventKind.Tackle: clip = (tackleVariation++ & 1) == 0 ? 4 : 5; priority = 4; volume = 0.34f; cooldown = 0.38f; break;
                case MatchEventKind.Goal: clip = 6; priority = 10; volume = 0.36f; cooldown = 0.30f; break;
                case MatchEventKind.Star: clip = 7; priority = 4; volume = 0.18f; cooldown = 0.35f; break;
                case MatchEventKind.Multiplier: clip = 8; priority = 5; volume = 0.20f; cooldown = 0.40f; break;
                case MatchEventKind.Warp: clip = 9; priority = 5; volume = 0.20f; cooldown = 0.45f; break;
                case MatchEventKind.Charge: clip = 10; priority = 4; volume = 0.18f; cooldown = 0.45f; break;
                case MatchEventKind.Dome: clip = 7; priority = 4; volume = 0.18f; cooldown = 0.45f; break;
                case MatchEventKind.Injury: clip = 11; priority = 6; volume = 0.22f; cooldown = 0.60f; break;
                case MatchEventKind.Kickoff: clip = 12; priority = 6; volume = 0.24f; cooldown = 0.50f; break;
                case MatchEventKind.End: clip = 13; priority = 7; volume = 0.20f; cooldown = 0.50f; break;
                case MatchEventKind.Coin: clip = 7; priority = 3; volume = 0.12f; cooldown = 0.45f; break;
                case MatchEventKind.Armor: clip = 8; priority = 3; volume = 0.12f; cooldown = 0.45f; break;
                case MatchEventKind.Effect:
                case MatchEventKind.Heal:
                    clip = evt.Kind == MatchEventKind.Effect ? 8 : 10;
                    priority = 3;
                    volume = evt.Kind == MatchEventKind.Effect ? 0.12f : 0.10f;
                    cooldown = 0.45f;
                    break;
                default: return;
            }
            AudioClip selected = clips[clip];
            if (selected == null) return;
            int id = (int)evt.Kind;
            float now = Time.unscaledTime;
            // Cooldowns are kept per kind, so kinds that share one clip, such as Star, Dome and
            // Coin, don't block each other.
            if (now - lastPlayed[id] < cooldown) return;
            lastPlayed[id] = now;
            if (evt.Kind == MatchEventKind.Goal)
            {
                PlayCrowd(crowdGoal, 0.58f);
                crowdLiftUntil = now + 7f;
            }
            else if (evt.Kind == MatchEventKind.End)
            {
                PlayCrowd(crowdEnd, 0.54f);
                crowdLiftUntil = now + 8f;
            }
            else if (evt.Kind == MatchEventKind.Tackle && now - lastCrowd > 5f && !crowd.isPlaying)
            {
                PlayCrowd(crowdTackle, 0.22f);
                lastCrowd = now;
            }
            // Takes the first free voice. If none is free, it picks the busy voice with the lowest
            // priority, the earliest one on ties.
            int selectedVoice = -1;
            int lowestPriority = int.MaxValue;
            for (int i = 0; i < VoiceCount; i++)
            {
                if (now >= busyUntil[i])
                {
                    selectedVoice = i;
                    break;
                }
                if (priorities[i] < lowestPriority)
                {
                    lowestPriority = priorities[i];
                    selectedVoice = i;
                }
            }
            // A busy voice is replaced only by a strictly higher priority. With all eight voices
            // busy and a bounce at priority 1 the lowest, a throw at priority 2 replaces it, while
            // another bounce is dropped.
            if (selectedVoice < 0 || (now < busyUntil[selectedVoice] && priority <= lowestPriority)) return;
            AudioSource voice = voices[selectedVoice];
            voice.Stop();
            voice.clip = selected;
            voice.volume = volume;
            voice.pitch = 1f;
            // Pan follows the event's horizontal position, capped at 0.55 either way; an x at half
            // of HalfWidth pans 0.275. Goal and end sounds stay centred.
            voice.panStereo = evt.Kind == MatchEventKind.Goal || evt.Kind == MatchEventKind.End ? 0f : Mathf.Clamp(evt.Position.x / ArenaRules.HalfWidth * 0.55f, -0.55f, 0.55f);
            priorities[selectedVoice] = priority;
            // Pitch was reset to 1 above, so the clip length is its real playing time and marks
            // when the voice frees up.
            busyUntil[selectedVoice] = now + selected.length;
            voice.Play();
        }

        private void PlayCrowd(AudioClip clip, float volume)
        {
            if (clip == null) return;
            crowd.Stop();
            crowd.clip = clip;
            crowd.volume = volume;
            crowd.Play();
        }
    }
}
