namespace WpfApp1.Model
{
    /// <summary>
    /// One tblx-to-dlbm mapping item of Configs\TBLX_Config.xml.
    /// </summary>
    public class TBLXConvert
    {
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
        public string DLBM { get; set; }
    }
}
