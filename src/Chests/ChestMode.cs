namespace SmartChest.Chests
{
    /// <summary>
    /// Strict: the chest takes only its categories. Overflow: it also takes what matched no chest.
    /// Strict is 0, so chests without a stored mode stay strict.
    /// </summary>
    public enum ChestMode
    {
        Strict = 0,
        Overflow
    }
}
