namespace WpfApp1.Model
{
    /// <summary>
    /// The county handed to a project preparation.
    /// </summary>
    public class ThreadParam
    {
        public string ThreadName { get; set; }
        public AnalysisExport analysisExport { get; set; }
    }
}
