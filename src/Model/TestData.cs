namespace WpfApp1.Model
{
    /// <summary>
    /// A data stage offered in the stage list; ItemType is its nodeid.
    /// </summary>
    public class TestData
    {
        public bool IsChecked { get; set; }
        public string Descriction { get; set; }
        public string ItemType { get; set; }
    }
}
