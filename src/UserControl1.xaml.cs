/*
 * Declares the two properties shared by the partial class: the county entry list bound to the grid
 * and the dissolved overlap path.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using WpfApp1.Model;

namespace WpfApp1
{
    /// <summary>
    /// UserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        #region 属性
        private List<AnalysisExport> ListData { get; set; }

        private string Overlap_AfterTreatment { get; set; }
        #endregion
    }
}
