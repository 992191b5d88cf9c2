/*
 * Each test passes "--mod" arguments with other mods' ids and checks how chest categories work
 * alongside them. The areas are quick stacking, store-all with favourites, protected inventory
 * rows, auto-store, restricted containers, chests in use by another player, and the start log.
 * Results are read from "> show" dumps and from the chest and player lines returned by
 * HostSession.Line. Config commands that end with a mod id set that mod's option rather than one
 * of this program's own.
 */
using Xunit;

namespace SmartChest.Tests
{
    public class CompatTests
    {
        /// <summary>
        /// This id is both passed as a loaded mod and named at the end of config commands that set
        /// that mod's own options.
        /// </summary>
        private const string Qss = "goldenrevolver.quick_stack_store";
        private static string Cats(string chest, params string[] names) => StoreTests.Cats(chest, names);

        [Fact]
        public void QuickStackAlsoMovesTheChestsCategoriesUnlessTheIntegrationIsOff()
        {
            string output = new HostSession().Run($"chest A 2 0; {Cats("A", "Wood")}; give Stone 5 1 1; give Wood 10 2 1; give FineWood 4 3 1; open A; "
                + "config Compatibilite QuickStackStore false; key R; show; config Compatibilite QuickStackStore true; key R; show", "--mod", Qss);

            // With the integration off, R moves nothing and A stays empty. With it on, Wood and
            // Fine wood are moved by A's Wood category, while Stone stays in the player's slot
            // (1,1).
            string[] screens = output.Split("> show");
            Assert.Contains("Quick stacked 0 item(s)", screens[0]);
            Assert.Equal("Chest A at 2,0: (empty)", HostSession.Line(screens[1], "Chest A"));
            Assert.Contains("Quick stacked 2 item(s)", screens[1]);
            Assert.Equal("Chest A at 2,0: Fine wood x4 (0,1), Wood x10 (1,1)", HostSession.Line(screens[2], "Chest A"));
            Assert.Equal("Player at 0,0: Stone x5 (1,1)", HostSession.Line(screens[2], "Player"));
        }

        [Fact]
        public void StoreAllRespectsStrictChestsAndFavouritesAreNotStoredByL()
        {
            // S keeps its default strict mode with Wood, and O is switched once to overflow. T
            // into S therefore takes only the Wood, leaving Stone for O's later T. Once Stone is
            // favourited, L stores the Wood but leaves the 2 Stone.
            string output = new HostSession().Run($"chest S 2 0; chest O 3 0; {Cats("S", "Wood")}; open O; click Categories; click Mode; close; "
                + "give Stone 5 1 1; give Wood 10 2 1; open S; key T; show; give Wood 3 2 2; open O; key T; show; "
                + $"config Favoriting FavoritedItems Stone {Qss}; give Stone 2 1 1; give Wood 1; key L; show", "--mod", Qss);

            string[] screens = output.Split("> show");
            Assert.Equal("Chest S at 2,0: Wood x10 (0,1)", HostSession.Line(screens[1], "Chest S"));
            Assert.Equal("Chest O at 3,0: Stone x5 (0,1), Wood x3 (1,1)", HostSession.Line(screens[2], "Chest O"));
            Assert.Equal("Player at 0,0: Stone x2 (1,1)", HostSession.Line(screens[3], "Player"));
        }

        [Fact]
        public void ProtectedRowsAreLeftByL()
        {
            // The Wood sits in row 3 and the Fine wood in row 1. With only the inventory mod
            // loaded, L stores the Fine wood and leaves row 3.
            string script = $"chest A 2 0; {Cats("A", "Wood")}; give Wood 10 1 3; give FineWood 4 1 1; key L; show";
            string output = new HostSession().Run(script, "--mod", "Azumatt.AzuExtendedPlayerInventory");
            Assert.Equal("Player at 0,0: Wood x10 (1,3)", HostSession.Line(output, "Player"));

            // Quick Stack Store's answer wins: off, nothing is protected; on, its last row is.
            output = new HostSession().Run(script, "--mod", "Azumatt.AzuExtendedPlayerInventory", "--mod", Qss);
            Assert.Equal("Player at 0,0: (empty)", HostSession.Line(output, "Player"));
            output = new HostSession().Run($"config Compatibility LastRowIsEquipment true {Qss}; " + script, "--mod", Qss);
            Assert.Equal("Player at 0,0: Wood x10 (1,3)", HostSession.Line(output, "Player"));
        }

        [Fact]
        public void AutoStoreFollowsTheChestsCategoriesAndModes()
        {
            // The 1 1 chest S takes 50 Wood in its single slot, and the rest and the Stone go to
            // the uncategorized U. The overflow chest O takes all three kinds. Once the
            // integration is off, the Wood chest T still takes Stone.
            string output = new HostSession().Run($"chest S 1 0 1 1; chest U 3 0; {Cats("S", "Wood")}; give Wood 60; give Stone 5; key Y; show; "
                + $"walk 100 0; chest O 101 0; {Cats("O", "Ores")}; open O; click Categories; click Mode; close; give Stone 2; give CopperOre 3; give Wood 1; key Y; show; "
                + $"walk 200 0; chest T 201 0; {Cats("T", "Wood")}; config Compatibilite AzuAutoStore false; give Stone 4; key Y; show", "--mod", "Azumatt.AzuAutoStore");

            string[] screens = output.Split("> show");
            Assert.Equal("Chest S at 1,0: Wood x50 (0,0)", HostSession.Line(screens[1], "Chest S"));
            Assert.Equal("Chest U at 3,0: Wood x10 (0,1), Stone x5 (1,1)", HostSession.Line(screens[1], "Chest U"));
            Assert.Equal("Chest O at 101,0: Stone x2 (0,1), Copper ore x3 (1,1), Wood x1 (2,1)", HostSession.Line(screens[2], "Chest O"));
            Assert.Equal("Chest T at 201,0: Stone x4 (0,1)", HostSession.Line(screens[3], "Chest T"));
        }

        [Fact]
        public void RestrictedPilesGetNoBarAndAreNotUsedByL()
        {
            const string dsp = "com.maxsch.valheim.DynamicStoragePiles";
            // The restriction is lifted so categories can be given to P, then set again. After
            // that, L finds no categorized chest and P's panel has no bar.
            string output = new HostSession().Run($"chest P 2 0 5 2 $piece_woodpile; config General RestrictedContainers none {dsp}; {Cats("P", "Wood")}; "
                + $"config General RestrictedContainers $piece_woodpile {dsp}; give Wood 10; key L; open P; show", "--mod", dsp);

            Assert.Contains("[Center] No categorized chest in range", output);
            Assert.DoesNotContain("SmartChestButtons", output.Substring(output.LastIndexOf("> show")));
        }

        [Fact]
        public void ChestInUseByAnotherPlayerIsSkippedUnlessMultiUserChestIsLoaded()
        {
            // The use command marks A as open elsewhere, so L skips it unless the multi-user mod
            // id is passed.
            string script = $"chest A 2 0; {Cats("A", "Wood")}; use A; give Wood 10; key L";
            Assert.Contains("[Center] No categorized chest in range", new HostSession().Run(script));
            Assert.Contains("[Center] 10 item(s) stored in 1 chest(s)", new HostSession().Run(script, "--mod", "com.maxsch.valheim.MultiUserChest"));
        }

        [Fact]
        public void StartLogNamesTheDetectedModsAndWarnsAboutAuga()
        {
            string output = new HostSession().Run("show", "--mod", "randyknapp.mods.auga", "--mod", "com.maxsch.valheim.MultiUserChest");

            // The ids appear sorted, not in argument order, and the second mod gets a warning line
            // of its own.
            Assert.Contains("Mods compatibles détectés : com.maxsch.valheim.MultiUserChest, randyknapp.mods.auga", output);
            Assert.Contains("[Warning:Smart Chest] Project Auga remplace l'interface", output);
        }
    }
}
