/*
 * Provides a fixed table of 48 character profiles and looks them up by any integer id, wrapping
 * ids that fall outside the table. The entries come in eight blocks of six, one block per
 * silhouette 0 to 7, with variants 0 to 5 in order, so an entry's index equals silhouette × 6 +
 * variant. Within a block the ball theft, ball control and damage resistance values are identical,
 * and only the speed, throw and impact multipliers differ between members. Silhouette 5, for
 * example, has ball theft 1.20 in every entry, and the profile constructor gives that whole block
 * aggression 1.35.
 */
namespace RalbeLor
{
    public static class CharacterRoster
    {
        /// <summary>
        /// Must equal the number of entries in Profiles, because Get reduces ids modulo this value
        /// and indexes the array with the result. Too small a value hides entries, and too large a
        /// value indexes past the end.
        /// </summary>
        public const int Count = 48;
        /// <summary>
        /// Built once, when the class is first used, and shared by every caller; callers can't
        /// alter the instances Get returns because every CharacterProfile field is readonly.
        /// Constructor arguments are positional: name, trait, speed, throw and impact, then
        /// silhouette and variant, then ball theft, ball control and damage resistance. The two
        /// integers therefore sit between the two groups of floats.
        /// </summary>
        private static readonly CharacterProfile[] Profiles =
        {
            new CharacterProfile("Mira Voss", "Windläuferin", 1.12f, 1.01f, 0.90f, 0, 0, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Jona Klee", "Kurvensprinter", 1.11f, 0.99f, 0.92f, 0, 1, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Sena Hart", "Außenbahnjägerin", 1.10f, 1.02f, 0.91f, 0, 2, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Niko Vale", "Flankenblitz", 1.09f, 1.03f, 0.93f, 0, 3, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Lina Sorel", "Taktwechslerin", 1.08f, 1.04f, 0.94f, 0, 4, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Eren Falk", "Geradenläufer", 1.12f, 0.98f, 0.91f, 0, 5, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Ada Corvin", "Fernwerferin", 0.98f, 1.12f, 0.94f, 1, 0, 0.95f, 1.00f, 1.00f),
            new CharacterProfile("Tarek Noll", "Bogenmeister", 0.99f, 1.11f, 0.94f, 1, 1, 0.95f, 1.00f, 1.00f),
            new CharacterProfile("Riva Dorn", "Hochpassgeberin", 1.00f, 1.10f, 0.93f, 1, 2, 0.95f, 1.00f, 1.00f),
            new CharacterProfile("Sami Orlan", "Linienwerfer", 1.01f, 1.09f, 0.94f, 1, 3, 0.95f, 1.00f, 1.00f),
            new CharacterProfile("Elin Marr", "Präzisionshand", 0.97f, 1.12f, 0.96f, 1, 4, 0.95f, 1.00f, 1.00f),
            new CharacterProfile("Kian Reeve", "Distanzspieler", 1.02f, 1.08f, 0.93f, 1, 5, 0.95f, 1.00f, 1.00f),
            new CharacterProfile("Bela Kranz", "Sperrriegel", 0.91f, 0.97f, 1.12f, 2, 0, 1.05f, 1.00f, 1.12f),
            new CharacterProfile("Ruben Stahl", "Kraftanker", 0.90f, 0.99f, 1.11f, 2, 1, 1.05f, 1.00f, 1.12f),
            new CharacterProfile("Yara Flint", "Blockbrecherin", 0.92f, 0.96f, 1.12f, 2, 2, 1.05f, 1.00f, 1.12f),
            new CharacterProfile("Dario Kemp", "Raumhalter", 0.93f, 0.96f, 1.10f, 2, 3, 1.05f, 1.00f, 1.12f),
            new CharacterProfile("Nela Brandt", "Kontaktspielerin", 0.94f, 0.97f, 1.09f, 2, 4, 1.05f, 1.00f, 1.12f),
            new CharacterProfile("Omar Brecht", "Mauermann", 0.90f, 1.00f, 1.10f, 2, 5, 1.05f, 1.00f, 1.12f),
            new CharacterProfile("Iva Kern", "Torwächterin", 0.96f, 1.01f, 1.07f, 3, 0, 1.00f, 1.10f, 1.05f),
            new CharacterProfile("Pavel Rune", "Torhüter", 0.95f, 1.03f, 1.06f, 3, 1, 1.00f, 1.10f, 1.05f),
            new CharacterProfile("Zora Velin", "Reflexhüterin", 0.99f, 1.00f, 1.05f, 3, 2, 1.00f, 1.10f, 1.05f),
            new CharacterProfile("Noel Arendt", "Zonenhüter", 0.97f, 1.02f, 1.05f, 3, 3, 1.00f, 1.10f, 1.05f),
            new CharacterProfile("Dina Merc", "Abwehrhüterin", 0.95f, 1.04f, 1.06f, 3, 4, 1.00f, 1.10f, 1.05f),
            new CharacterProfile("Levin Fox", "Torraumleser", 0.98f, 1.01f, 1.05f, 3, 5, 1.00f, 1.10f, 1.05f),
            new CharacterProfile("Kora Weiss", "Veteranin", 0.99f, 1.05f, 1.03f, 4, 0, 1.05f, 1.05f, 1.05f),
            new CharacterProfile("Malik Grey", "Altmeister", 1.00f, 1.04f, 1.02f, 4, 1, 1.05f, 1.05f, 1.05f),
            new CharacterProfile("Tina Varek", "Feldstrategin", 1.01f, 1.04f, 1.01f, 4, 2, 1.05f, 1.05f, 1.05f),
            new CharacterProfile("Joris Beck", "Spielgestalter", 1.02f, 1.03f, 1.01f, 4, 3, 1.05f, 1.05f, 1.05f),
            new CharacterProfile("Edda Venn", "Spurleserin", 0.99f, 1.06f, 1.00f, 4, 4, 1.05f, 1.05f, 1.05f),
            new CharacterProfile("Rami Holt", "Raumdenker", 1.01f, 1.02f, 1.04f, 4, 5, 1.05f, 1.05f, 1.05f),
            new CharacterProfile("Nyra Sol", "Duellantin", 1.08f, 1.05f, 0.92f, 5, 0, 1.20f, 1.05f, 1.00f),
            new CharacterProfile("Aris Blum", "Finteure", 1.07f, 1.06f, 0.93f, 5, 1, 1.20f, 1.05f, 1.00f),
            new CharacterProfile("Vera Kahn", "Klingenläuferin", 1.09f, 1.03f, 0.92f, 5, 2, 1.20f, 1.05f, 1.00f),
            new CharacterProfile("Lio Serra", "Schattenläufer", 1.06f, 1.07f, 0.93f, 5, 3, 1.20f, 1.05f, 1.00f),
            new CharacterProfile("Maia Fen", "Nahkampfleserin", 1.07f, 1.04f, 0.95f, 5, 4, 1.20f, 1.05f, 1.00f),
            new CharacterProfile("Cem Viren", "Wendekünstler", 1.08f, 1.02f, 0.95f, 5, 5, 1.20f, 1.05f, 1.00f),
            new CharacterProfile("Otis Raab", "Träger", 0.95f, 1.00f, 1.08f, 6, 0, 1.00f, 1.15f, 1.15f),
            new CharacterProfile("Faye Nord", "Rückraumstütze", 0.96f, 1.01f, 1.07f, 6, 1, 1.00f, 1.15f, 1.15f),
            new CharacterProfile("Boris Selk", "Panzerläufer", 0.94f, 1.01f, 1.09f, 6, 2, 1.00f, 1.15f, 1.15f),
            new CharacterProfile("Luka Fern", "Abfangspieler", 0.97f, 1.00f, 1.07f, 6, 3, 1.00f, 1.15f, 1.15f),
            new CharacterProfile("Maren Quist", "Wellenbrecherin", 0.95f, 1.02f, 1.08f, 6, 4, 1.00f, 1.15f, 1.15f),
            new CharacterProfile("Rafi Demir", "Stoßfänger", 0.96f, 0.99f, 1.09f, 6, 5, 1.00f, 1.15f, 1.15f),
            new CharacterProfile("Sila Noor", "Sturmtänzerin", 1.06f, 1.08f, 0.91f, 7, 0, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Finn Havel", "Sprungwerfer", 1.05f, 1.09f, 0.92f, 7, 1, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Nora Finch", "Luftspielerin", 1.07f, 1.07f, 0.91f, 7, 2, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Theo Sanz", "Flugbahnleser", 1.04f, 1.10f, 0.93f, 7, 3, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Ayla Renk", "Hochfliegerin", 1.08f, 1.06f, 0.92f, 7, 4, 1.00f, 1.00f, 1.00f),
            new CharacterProfile("Benno Lux", "Sprungjäger", 1.05f, 1.08f, 0.94f, 7, 5, 1.00f, 1.00f, 1.00f)
        };

        /// <summary>
        /// The double modulo maps negative ids into range as well. For id -1, -1 % 48 is -1; adding
        /// 48 gives 47, and 47 % 48 stays 47. Id 50 gives 2 and id 48 gives 0. Since id % Count
        /// lies strictly between -48 and 48, adding Count can't overflow, even for int.MinValue.
        /// </summary>
        public static CharacterProfile Get(int id) => Profiles[((id % Count) + Count) % Count];
    }
}
