/*
 * Drives scripted sessions through the controls reached from the player's inventory, then checks
 * the text screens they print. It covers the storing button bar and its placement setting, the
 * item search that marks nearby chests, and the sort order inside a chest. Each test builds one
 * semicolon-separated script, runs it in a fresh HostSession and splits the output at every ">
 * show". screens[1] is then the first printed screen, together with the commands that follow it.
 */
using Xunit;

namespace SmartChest.Tests
{
    public class InventoryTests
    {
        [Fact]
        public void InventoryBarStoresByCategoryAndFollowsItsConfig()
        {
            string output = new HostSession().Run("chest A 2 0; open A; click Catégories; click Bois; close; give Wood 10; "
                + "inventory; show; click Ranger par catégorie; config Interface PositionBoutonsInventaire Dessous; show; close; show", "--lang", "French");

            // Splitting at "> show" leaves screens[0] as everything before the first show, so
            // screens[1], screens[2] and screens[3] follow the inventory opening, the config
            // change and the close.
            string[] screens = output.Split("> show");
            // With French chosen, the bar's first button carries the French label that the script
            // clicks, and it sits at y 6 before the position setting changes.
            Assert.Contains("[SmartChestInventoryButtons] at (0, 6) size (306, 34)\n  #1 [Ranger par catégorie]\n  #2 [Rechercher]", screens[1]);
            Assert.Contains("[Center] 10 objet(s) rangé(s) dans 1 coffre(s)", screens[1]);
            // After the position is set to Dessous, the same bar reports y -6 without being
            // reopened.
            Assert.Contains("[SmartChestInventoryButtons] at (0, -6)", screens[2]);
            Assert.DoesNotContain("SmartChestInventoryButtons", screens[3]);
        }

        [Fact]
        public void SearchHighlightsTheNearbyChestsHoldingTheItemForItsDuration()
        {
            // This sequence makes whichever chest was just opened a Wood chest and stores into it,
            // so each use must follow an open.
            string fill = "click Categories; click Wood; click Store here; close";
            // F is 40 away, so the player walks there to fill it and then back to the origin,
            // while S holds only Stone.
            string output = new HostSession().Run($"chest A 2 0; chest B 4 0; chest F 40 0; chest S 3 0; give Wood 10; give FineWood 4; open A; {fill}; "
                + $"give Wood 7; open B; {fill}; walk 40 0; give Wood 5; open F; {fill}; walk 0 0; give Stone 3; open S; click Categories; click Materials; click Store here; close; "
                + "inventory; click Search; type Item  ; click Find; type Item wood; click Find; show; wait 16; show; type Item zzz; click Find");

            string[] screens = output.Split("> show");
            // The blank search prints no message before the next command, and the wood search
            // counts only A and B.
            Assert.Contains("> type Item\n> click Find\n> type Item wood\n> click Find\n[Center] 2 chest(s) found", screens[0]);
            // A matches on Wood, and its label lists every stack it holds, Fine wood included.
            Assert.Equal("Chest A at 2,0: Wood x10 (0,1), Fine wood x4 (1,1) [highlighted] label: Wood x10 | Fine wood x4", HostSession.Line(screens[1], "Chest A"));
            Assert.Equal("Chest B at 4,0: Wood x7 (0,1) [highlighted] label: Wood x7", HostSession.Line(screens[1], "Chest B"));
            Assert.Equal("Chest F at 40,0: Wood x5 (0,1)", HostSession.Line(screens[1], "Chest F"));
            Assert.Equal("Chest S at 3,0: Stone x3 (0,1)", HostSession.Line(screens[1], "Chest S"));
            // After wait 16 the labels are gone, and a search with no match prints the no-chest
            // message.
            Assert.DoesNotContain("label", screens[2]);
            Assert.EndsWith("[Center] No nearby chest holds this item\n", screens[2]);
        }

        [Fact]
        public void SortLaysTheChestOutByCategoryRankThenName()
        {
            string output = new HostSession().Run("chest A 2 0; give Coins 7; give SwordBronze 1 1 1; give Raspberry 5; give Wood 20; give Fish1 3; "
                + "open A; click Categories; click Mode; click Store here; click Sort; show");

            // Trace of the expected order: Wood (bois), then Perch before Raspberries (both
            // nourriture, by name), then Bronze sword (armes), then Coins (no category) last,
            // whatever order they were given in.
            Assert.Contains("[Center] Chest sorted", output);
            Assert.Equal("Chest A at 2,0: Wood x20 (0,0), Perch x3 (1,0), Raspberries x5 (2,0), Bronze sword x1 (3,0), Coins x7 (4,0)",
                HostSession.Line(output, "Chest A"));
        }
    }
}
