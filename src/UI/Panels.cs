namespace SmartChest.UI
{
    /// <summary>Un seul panneau du mod à la fois : chaque ouverture ferme les autres.</summary>
    public static class Panels
    {
        public static void CloseAll()
        {
            ChestPanel.Close();
            CategoryManagerPanel.Close();
            ItemEditorPanel.Close();
            SearchPanel.Close();
        }
    }
}
