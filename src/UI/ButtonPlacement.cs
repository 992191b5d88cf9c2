namespace SmartChest.UI
{
    /// <summary>Where a button bar sits around its panel (config values, hence French).</summary>
    public enum ButtonPlacement
    {
        Dessus,
        Dessous,
        Gauche,
        Droite
    }
}
