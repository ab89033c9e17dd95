namespace WpfApp1.Model
{
    /// <summary>
    /// A queued change-engine run: the county, the engine parameters and the outcome text.
    /// </summary>
    public class CustomIDGParm
    {
        public AnalysisExport analysisExport { get; set; }
        public Kingo.PluginServiceInterface.Model.IDGParameter PressParameter { get; set; }
        public string ErrorMessage { get; set; }
    }
}
