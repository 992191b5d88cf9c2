/*
 * Checks that starting the host with no catalog file writes one listing the ten built-in category
 * ids and no DisplayName field.
 */
using System.IO;
using Xunit;

namespace SmartChest.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void BootingTheHostWritesTheCatalogWithItsCategories()
        {
            var game = new HostSession();
            string output = game.Run("show");

            Assert.Contains("Loading [Smart Chest 1.0.0]", output);
            string catalog = File.ReadAllText(game.CatalogPath);
            foreach (string id in new[] { "bois", "minerais", "materiaux", "nourriture", "potions", "armes", "armures", "munitions", "outils", "trophees" })
                Assert.Contains($"\"Id\": \"{id}\"", catalog);
            Assert.DoesNotContain("DisplayName", catalog);
        }
    }
}
