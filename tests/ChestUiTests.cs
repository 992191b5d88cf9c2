/*
 * Each test runs a semicolon-separated command script through a HostSession and checks the text it
 * returns. Whole screen dumps are taken by splitting on "> show", single lines by
 * HostSession.Line, and saved state by reading the file at CatalogPath. The tests cover which
 * chests get the button bar and what Store here does. They also cover the chest panel's category,
 * mode and priority controls, the category manager, and bar layout set by config. The last test
 * checks how an input field with focus changes key handling.
 */
using System.IO;
using Xunit;

namespace SmartChest.Tests
{
    public class ChestUiTests
    {
        [Fact]
        public void PlayerBuiltChestsGetTheButtonBarAndStoreHereUsesThatChestAlone()
        {
            var game = new HostSession();
            string output = game.Run($"chest A 2 0; chest B 3 0; chest W 4 0 5 2 $piece_chestwood world; chest T 5 0 5 2 $piece_chestwood tomb; "
                + $"{StoreTests.Cats("A", "Wood")}; {StoreTests.Cats("B", "Wood")}; give Wood 10; give Stone 3; "
                + "open W; show; open T; show; open A; show; click Store here; show");

            // Piece 1 starts with the dump taken after opening W, piece 2 after T, and piece 3
            // after A. W and T were made with extra piece and kind words and must get no bar.
            string[] screens = output.Split("> show");
            Assert.DoesNotContain("SmartChestButtons", screens[1]);
            Assert.DoesNotContain("SmartChestButtons", screens[2]);
            Assert.Contains("[SmartChestButtons] at (0, -6) size (462, 34)\n  #1 [Categories]\n  #2 [Store here]\n  #3 [Sort]", screens[3]);
            // Store here fills only the open chest A. B also has the Wood category yet stays
            // empty, and the Stone is not counted among the 10.
            Assert.Contains("[Center] 10 item(s) stored in 1 chest(s)", output);
            Assert.Equal("Chest A at 2,0: Wood x10 (0,1)", HostSession.Line(output, "Chest A"));
            Assert.Equal("Chest B at 3,0: (empty)", HostSession.Line(output, "Chest B"));

            // In a fresh session where A has no category, Store here gives a message instead of
            // storing.
            output = new HostSession().Run("chest A 2 0; give Wood 10; open A; click Store here");
            Assert.Contains("[Center] This chest has no category", output);
        }

        [Fact]
        public void ChestPanelSetsCategoriesModeAndPriorityAndCreatesCategories()
        {
            var game = new HostSession();
            // Wood is ticked and Ores ticked then unticked, so only Wood stays on. Mode is
            // switched once, and the priority goes down once and up twice. A blank name is then
            // submitted after Silver.
            string output = game.Run("chest A 2 0 1 1; open A; click Categories; click Wood; click Ores; click Ores; click Mode; "
                + "click -; click +; click +; look A; type Category Silver; click New category; type Category  ; click New category; show; "
                + "close; show; give Wood 60; key L; look A");

            Assert.Contains("Wood chest\n<color=#A0522D>Wood</color> <color=#CCCCCC>+Rest</color> <color=#CCCCCC>(Priority 2)</color>\n", output);
            Assert.Contains("  #1 [x] Wood\n  #2 [ ] Ores\n", output);
            Assert.Contains("  #11 [x] Silver\n  #12 [Mode : Overflow]", output);
            Assert.DoesNotContain("perso_cat", File.ReadAllText(game.CatalogPath));
            Assert.DoesNotContain("Woodpanel", output.Substring(output.LastIndexOf("> show")));
            // A was made with 1 1 after its position, so 60 wood fills it and look A ends with the
            // FULL tag.
            Assert.EndsWith("<color=#CCCCCC>(Priority 2)</color> <color=#FF5050>FULL</color>\n", output);

            // Eleven presses of + after one - go past the top, so the final dump shows the
            // priority held at 9 with its + control disabled.
            output = new HostSession().Run("chest A 2 0; open A; click Categories; click -; " + string.Concat(System.Linq.Enumerable.Repeat("click +; ", 11)) + "show");
            Assert.Contains("[Priority : 9] (disabled)", output);
            Assert.DoesNotContain("Priority : 0", output.Substring(output.LastIndexOf("> show")));
        }

        [Fact]
        public void CategoryManagerRecoloursRenamesHidesAndDeletesOnSecondClick()
        {
            var game = new HostSession();
            string output = game.Run("chest A 2 0; open A; click Categories; type Category Silver; click New category; click Manage; "
                + "click #1; type Wood Timber; type Timber Wood; click Hide; click Delete; show; click Confirm; click Back; show");

            string catalog = File.ReadAllText(game.CatalogPath);
            // After the renames the default Wood entry keeps its name and is saved hidden. After
            // Confirm the Silver entry is gone from the catalog.
            Assert.Contains("\"Id\": \"bois\",\n      \"Name\": \"Wood\",\n      \"Color\": \"E6194B\",\n      \"IsDefault\": true,\n      \"Hidden\": true", catalog);
            Assert.Contains("[Confirm?]", output);
            Assert.DoesNotContain("perso_silver", catalog);
            string back = output.Substring(output.LastIndexOf("> show"));
            // Back in the chest panel, hidden Wood no longer takes slot #1, and the mode shows its
            // default.
            Assert.Contains("  #1 [ ] Ores\n", back);
            Assert.Contains("[Mode : Strict]", back);
        }

        [Fact]
        public void ChangingTheBarConfigRebuildsTheBar()
        {
            string output = new HostSession().Run("chest A 2 0; open A; config Interface PositionBoutons Droite; config Interface DecalageX 10; "
                + "config Interface DecalageY -5; config Interface LargeurBoutons 200; show");

            // Only the final geometry is checked, so each config change must rebuild the bar that
            // is already open.
            Assert.Contains("[SmartChestButtons] at (16, -5) size (200, 114)", output);
        }

        [Fact]
        public void WhileAFieldHasTheFocusTheInventoryIgnoresKeysAndLStoresNothing()
        {
            string output = new HostSession().Run($"chest A 2 0; {StoreTests.Cats("A", "Wood")}; give Wood 10; open A; click Categories; "
                + "focus Category; key L; key Tab; show; type Category x; key L; key Tab; show");

            // While the field has focus, L stores nothing (piece 0) and Tab leaves the bar open
            // (piece 1). After typing, the same keys store and then close the inventory, so piece
            // 2 has no bar.
            string[] screens = output.Split("> show");
            Assert.DoesNotContain("[Center]", screens[0]);
            Assert.Contains("[SmartChestButtons]", screens[1]);
            Assert.Contains("[Center] 10 item(s) stored in 1 chest(s)", screens[1]);
            Assert.DoesNotContain("[SmartChestButtons]", screens[2]);
        }
    }
}
