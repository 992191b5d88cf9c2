/*
 * Checks the per-item category editor opened with K over a slot, how its overrides are saved to
 * and removed from the catalog file, and the category line on item tooltips. The first test runs
 * two scripts on the same HostSession, so the second starts from the catalog the first one saved.
 */
using System.IO;
using Xunit;

namespace SmartChest.Tests
{
    public class ItemEditorTests
    {
        [Fact]
        public void KOverAnItemEditsItsCategoriesAndResetBringsTheRuleBack()
        {
            var game = new HostSession();
            // Slot 4,2 is empty, so K there opens nothing, while 2,1 is where the copper ore was
            // placed.
            string output = game.Run("give CopperOre 5 2 1; inventory; hover 4 2; key K; show; hover 2 1; key K; show; click Materials; click Ores; show");
            string[] screens = output.Split("> show");

            Assert.DoesNotContain("Woodpanel", screens[1]);
            // Before any edit, Ores is ticked by the automatic rule, and clicking Materials then
            // Ores moves the tick and marks the item edited.
            Assert.Contains("  Copper ore\n  #1 [ ] Wood\n  #2 [x] Ores\n  #3 [ ] Materials", screens[2]);
            Assert.Contains("  Copper ore (edited)\n  #1 [ ] Wood\n  #2 [ ] Ores\n  #3 [x] Materials", screens[3]);
            Assert.Contains("\"Prefab\": \"CopperOre\",\n      \"Categories\": [\n        \"materiaux\"", File.ReadAllText(game.CatalogPath));

            // A new session reads the override back; the chest's grid is edited too.
            output = game.Run($"chest M 2 0; {StoreTests.Cats("M", "Materials")}; give CopperOre 5 2 1; key L; open M; hover 0 1 chest; key K; click Automatic; show");
            // M takes only Materials, so the ore reaching it through key L shows that the saved
            // override was read back.
            Assert.Equal("Chest M at 2,0: Copper ore x5 (0,1)", HostSession.Line(output, "Chest M"));
            Assert.Contains("  Copper ore\n  #1 [ ] Wood\n  #2 [x] Ores\n", output);
            // Choosing Automatic drops the item's entry from the catalog file.
            Assert.DoesNotContain("CopperOre", File.ReadAllText(game.CatalogPath));
        }

        [Fact]
        public void TooltipShowsTheItemsColouredCategoriesUnlessTurnedOff()
        {
            string output = new HostSession().Run("give CopperOre 1 2 1; give Coins 1 3 1; tooltip 2 1; tooltip 3 1; config Affichage CategoriesDansInfobulle false; tooltip 2 1");

            // Copper ore gets a coloured category line, while Coins, which has no category, gets
            // none.
            Assert.Contains("> tooltip 2 1\nCopper ore\nMaterial (1/30)\nCategories : <color=#B87333>Ores</color>\n> tooltip 3 1\nCoins\nMisc (1/999)\n> config", output);
            Assert.EndsWith("> tooltip 2 1\nCopper ore\nMaterial (1/30)\n", output);
        }
    }
}
