/*
 * Holds one character's fixed stats in readonly fields set once by the constructor. Most come
 * straight from arguments, while Aggression and BallPredictionSeconds are derived from the
 * silhouette value alone.
 */
namespace RalbeLor
{
    public sealed class CharacterProfile
    {
        public readonly string Name;
        public readonly string Trait;
        public readonly float SpeedMultiplier;
        public readonly float ThrowMultiplier;
        public readonly float ImpactMultiplier;
        public readonly float BallTheft;
        public readonly float BallControl;
        public readonly float DamageResistance;
        public readonly float Aggression;
        public readonly float BallPredictionSeconds;
        public readonly int Silhouette;
        public readonly int Variant;

        public CharacterProfile(string name, string trait, float speed, float throwing, float impact,
            int silhouette, int variant, float ballTheft, float ballControl, float damageResistance)
        {
            Name = name;
            Trait = trait;
            SpeedMultiplier = speed;
            ThrowMultiplier = throwing;
            ImpactMultiplier = impact;
            Silhouette = silhouette;
            Variant = variant;
            BallTheft = ballTheft;
            BallControl = ballControl;
            DamageResistance = damageResistance;
            // Only silhouettes 5, 2, 1 and 0 change aggression. Any other value, including
            // out-of-range ones, gets 1.0, so silhouette 7 yields 1.0.
            Aggression = silhouette == 5 ? 1.35f
                : silhouette == 2 ? 1.20f
                : silhouette == 1 ? 0.80f
                : silhouette == 0 ? 0.85f
                : 1.0f;
            // Silhouettes 1 and 4 look 0.55 seconds ahead; every other silhouette looks 0.35
            // seconds ahead.
            BallPredictionSeconds = silhouette == 1 || silhouette == 4 ? 0.55f : 0.35f;
        }
    }
}
