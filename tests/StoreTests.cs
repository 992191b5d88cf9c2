/*
 * Checks the store key that moves player items into nearby chests by category, along with the
 * chest settings it follows: priority, overflow chests without categories, and full-chest notices.
 * It also covers catalog persistence: custom categories and item overrides survive a reload, a
 * broken catalog falls back to defaults, and the dump command writes one tab-separated line per
 * item.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace SmartChest.Tests
{
    public class StoreTests
    {
        /// <summary>Gives a chest its categories through the chest panel, as a player does.</summary>
        internal static string Cats(string chest, params string[] names)
            => $"open {chest}; click Categories; click " + string.Join("; click ", names) + "; close";

        [Fact]
        public void StoreKeySortsEachKindIntoTheNearbyChestOfItsCategory()
        {
            var game = new HostSession();
            string output = game.Run($"chest A 2 0; chest B 3 0; chest C 30 0; {Cats("A", "Wood")}; {Cats("B", "Ores")}; {Cats("C", "Wood")}; "
                + "give Wood 30; give CopperOre 10; give Coins 5; give Wood 5 0 0; key L; show");

            // 30 Wood into A plus 10 copper ore into B makes 40; C also takes Wood but is 30 away
            // and stays empty.
            Assert.Contains("[Center] 40 item(s) stored in 2 chest(s)", output);
            Assert.Equal("Chest A at 2,0: Wood x30 (0,1)", HostSession.Line(output, "Chest A"));
            Assert.Equal("Chest B at 3,0: Copper ore x10 (0,1)", HostSession.Line(output, "Chest B"));
            Assert.Equal("Chest C at 30,0: (empty)", HostSession.Line(output, "Chest C"));
            // Coins have no category and stay with the player, as does the Wood stack placed at
            // 0,0, which is why the count is 40 rather than 45.
            Assert.Equal("Player at 0,0: Wood x5 (0,0), Coins x5 (2,3)", HostSession.Line(output, "Player"));
        }

        [Fact]
        public void StoreKeyWithNoCategorizedChestInRangeSaysSo()
        {
            // A is near but has no categories, and B has Wood but is 40 away, so no chest
            // qualifies.
            string output = new HostSession().Run($"chest A 2 0; chest B 40 0; {Cats("B", "Wood")}; give Wood 30; key L");

            Assert.Contains("[Center] No categorized chest in range", output);
        }

        [Fact]
        public void PriorityChestFillsFirstOverflowTakesTheRestAndFullChestsAreReported()
        {
            // N is nearer, P has priority 1; O is an overflow chest without categories. Each holds one stack.
            string output = new HostSession().Run($"chest N 1 0 1 1; chest P 5 0 1 1; chest O 3 0 1 1; {Cats("N", "Wood")}; "
                + "open P; click Categories; click Wood; click +; close; open O; click Categories; click Mode; close; "
                + "give Stone 5; give Wood 120; key L; show");

            // Trace with stacks of 50: P fills first for its priority, N takes the next 50, O's
            // single slot takes the 5 Stone, and 20 Wood stay with the player, giving 50 + 50 + 5
            // = 105.
            Assert.Equal("Chest P at 5,0: Wood x50 (0,0)", HostSession.Line(output, "Chest P"));
            Assert.Equal("Chest N at 1,0: Wood x50 (0,0)", HostSession.Line(output, "Chest N"));
            Assert.Equal("Chest O at 3,0: Stone x5 (0,0)", HostSession.Line(output, "Chest O"));
            Assert.Contains("[Center] 105 item(s) stored in 3 chest(s)", output);
            // One full-chest notice is shown for each Wood chest that filled, P and N.
            Assert.Equal(2, Regex.Matches(output, @"\[TopLeft\] Chest full: <color=#A0522D>Wood</color>").Count);
            Assert.Contains("Wood x20", HostSession.Line(output, "Player"));
        }

        [Fact]
        public void OverridesAndCustomCategoriesSurviveAReload()
        {
            var game = new HostSession();
            // Typing Silver and clicking New category creates a custom category stored under the
            // id perso_silver.
            game.Run("chest A 2 0; open A; click Categories; type Category Silver; click New category; close; "
                + "give CopperOre 5 2 1; inventory; hover 2 1; key K; click Materials; click Ores");
            string output = game.Run("console smartchest_dump");

            Assert.Contains("1 objets modifiés", output);
            string catalog = File.ReadAllText(game.CatalogPath);
            Assert.Contains("\"Id\": \"perso_silver\"", catalog);
            // In the dump, the override shows materiaux as the item's category and manuel as its
            // source.
            Assert.Contains("CopperOre\tCopper ore\tMaterial\tmateriaux\tmanuel", File.ReadAllText(Path.Combine(game.Dir, "BepInEx/config/SmartChest/dump.txt")));
        }

        [Fact]
        public void BrokenCatalogIsKeptAsideAndTheDefaultsComeBack()
        {
            var game = new HostSession();
            Directory.CreateDirectory(Path.GetDirectoryName(game.CatalogPath));
            // Text that is not valid JSON makes the load fail.
            File.WriteAllText(game.CatalogPath, "{ not json");
            string output = game.Run("show");

            Assert.Contains("Catalogue chargé : 10 catégories", output);
            // The unreadable file is kept byte for byte beside the catalog, and a new default
            // catalog is written.
            Assert.Equal("{ not json", File.ReadAllText(game.CatalogPath + ".broken"));
            Assert.Contains("\"Id\": \"trophees\"", File.ReadAllText(game.CatalogPath));
        }

        [Fact]
        public void DumpWritesEachItemWithItsAutomaticCategory()
        {
            var game = new HostSession();
            string output = game.Run("console smartchest_dump");

            string dump = File.ReadAllText(Path.Combine(game.Dir, "BepInEx/config/SmartChest/dump.txt"));
            // 13 items are written, one line each, ordered by prefab: prefab, display name, item
            // type, category id and then auto or manuel; Coins has an empty category field.
            Assert.Contains("13 objets écrits dans", output);
            Assert.Equal(new[]
            {
                "ArmorLeatherChest\tLeather tunic\tChest\tarmures\tauto",
                "ArrowWood\tWood arrow\tAmmo\tmunitions\tauto",
                "Coins\tCoins\tMisc\t\tauto",
                "CopperOre\tCopper ore\tMaterial\tminerais\tauto",
                "FineWood\tFine wood\tMaterial\tbois\tauto",
                "Fish1\tPerch\tFish\tnourriture\tauto",
                "Hammer\tHammer\tTool\toutils\tauto",
                "MeadHealthMinor\tMinor healing mead\tConsumable\tpotions\tauto",
                "Raspberry\tRaspberries\tConsumable\tnourriture\tauto",
                "Stone\tStone\tMaterial\tmateriaux\tauto",
                "SwordBronze\tBronze sword\tOneHandedWeapon\tarmes\tauto",
                "TrophyDeer\tDeer trophy\tTrophy\ttrophees\tauto",
                "Wood\tWood\tMaterial\tbois\tauto",
            }, dump.TrimEnd().Split('\n'));
        }
    }
}
