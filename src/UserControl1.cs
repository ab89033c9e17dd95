/*
 * Drives the change-analysis window. Choosing a folder builds ListData with one AnalysisExport per
 * county code, and links each entry by name to its summary Excel and its checked-data geodatabase.
 * For each checked entry, btn_oK_Click prepares a work folder on the UI thread with InitData,
 * InitData_DLTBGXGC or InitData_DLTBGX. That step copies templates, loads change features and sets
 * up the project file. It then queues ExecuteBG on ThreadManager. Under locObj, ExecuteBG writes
 * the county change table and one row of the shared summary workbook. CompleteCallBack then copies
 * the result into the entry's Prompt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfApp1.Helper;
using WpfApp1.Model;
using System.Xml.Linq;
using Aspose.Cells;
using ExcelDataReader;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geometry;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.AE.GPHelper;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Platform.Helper;
using KGIS.Framework.ThreadManager;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.ExtensionMethod;
using KGIS.Framework.Utils.Helper;
using System.Collections;
using KGIS.Framework.AE.Helper;
using KGIS.Framework.Platform.ExternalServices;
using log4net;
using Kingo.PluginServiceInterface.Model;
using Kingo.PluginServiceInterface;
using System.Diagnostics;
using LoadingHelper = KUI.Windows.LoadingHelper;
using Path = System.IO.Path;

namespace WpfApp1
{
    /// <summary>
    /// UserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// These are the stage choices shown in RelatedCombox. Each selected ItemType is written
        /// into the nodeid filter built in InitData.
        /// </summary>
        List<TestData> list = new List<TestData>();
        /// <summary>
        /// ExecuteBG holds this lock for its whole statistics phase. Only one worker at a time
        /// therefore writes the shared workbook and report files.
        /// </summary>
        public object locObj = new object();
        public UserControl1()
        {
            InitializeComponent();


            // All five stages start checked and are added to the combo's selection. InitData
            // therefore filters on nodeid 1 to 5 unless the user changes it.
            list.Add(new TestData() { IsChecked = true, Descriction = "县级填报", ItemType = "1" });
            list.Add(new TestData() { IsChecked = true, Descriction = "市级审核", ItemType = "2" });
            list.Add(new TestData() { IsChecked = true, Descriction = "省级审核", ItemType = "3" });
            list.Add(new TestData() { IsChecked = true, Descriction = "国家核查", ItemType = "4" });
            list.Add(new TestData() { IsChecked = true, Descriction = "地类核查通过", ItemType = "5" });

            RelatedCombox.DisplayMember = "Descriction";
            RelatedCombox.ItemsSource = list;
            list.Where(t => t.IsChecked).ToList().ForEach(RelatedCombox.SelectedItems.Add);

        }
        /// <summary>
        /// Asks for the change-data folder and shows it in bgfwpath. It rebuilds ListData with the
        /// single-file or multi-file scanner, depending on cbSingle, and then rebinds the grid.
        /// </summary>
        private void SelectBGTB_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderDialog.Description = "请选择变更数据文件夹";

                System.Windows.Forms.DialogResult result = folderDialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
                {
                    // Reads the folder's access rules. A folder whose audit rules are protected is
                    // refused before anything is scanned.
                    var sinfo = new DirectorySecurity(folderDialog.SelectedPath, AccessControlSections.Access);

                    if (sinfo.AreAuditRulesProtected)
                    {
                        MessageHelper.ShowTips(string.Format("系统对路径[{0}]的读取权限不足无法读取！", folderDialog.SelectedPath));
                        return;
                    }
                    
                    // The scanners replace ListData with a new list, so the grid is unbound first
                    // and bound to the new list afterwards.
                    gvCtrl.ItemsSource = null;
                    bgfwpath.Text = folderDialog.SelectedPath;

                    if (cbSingle.IsChecked ==true)
                    {
                        FindFile_Single(bgfwpath.Text);
                    }
                    else
                    {
                        FindmultipleFile(bgfwpath.Text);
                    }

                    gvCtrl.ItemsSource = ListData;
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex.Message);
                LogAPI.Debug(ex.StackTrace);
                MessageHelper.ShowTips("选择变更图斑文件异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Builds ListData from one change source: the dissolved AfterTreatment class when
        /// Overlap_AfterTreatment is set, otherwise the first shapefile under dirPath. It makes one
        /// entry per distinct xzqdm that passes FilterateXZQ. All entries share the same source and
        /// differ only in XZQDM, which InitData uses as a filter. Errors are logged and shown, not
        /// thrown.
        /// </summary>
        public void FindFile_Single(string dirPath)
        {
            ListData = new List<AnalysisExport>();

            IFeatureClass ifc = null;
            List<string> filePaths = new List<string>();
            FileInfo fi = null;
            List<string> YuJieXZQDM = new List<string>();

            try
            {
                string[] allfiles = null;

                // Overlap_AfterTreatment ends in \AfterTreatment, and removing that suffix gives
                // the BGDB.gdb path. ResultType gdb makes InitData open ParentFolder as a file
                // geodatabase and use FileName as the class name.
                if (!Overlap_AfterTreatment.IsNullOrEmpty())
                {
                    string afterTreatmentFolder = Overlap_AfterTreatment.Replace(@"\AfterTreatment", "");
                    IWorkspaceAPI iWorkSpace = new WorkspaceAPI(afterTreatmentFolder, WorkspaceTypeEnum.ESRIFILEGDB);
                    IFeatureClassAPI iFeatureClass = iWorkSpace.OpenFeatureClass("AfterTreatment");
                    ifc = iFeatureClass.FeatureClass;


                    // The source's distinct county codes, sorted, are cut down to those under the
                    // registered prefixes.
                    YuJieXZQDM = GetLayerUniqueFieldValueByDataStatistics(ifc, "xzqdm");
                    YuJieXZQDM = FilterateXZQ(YuJieXZQDM);

                    foreach (string xzqdm in YuJieXZQDM)
                    {
                        var adExport = new AnalysisExport();
                        adExport.ParentFolder = afterTreatmentFolder;
                        adExport.FileName = "AfterTreatment";
                        adExport.IsChecked = false;
                        adExport.XZQDM = xzqdm;
                        adExport.ResultType = "gdb";
                        adExport.FullName = afterTreatmentFolder;
                        adExport.BGFWName = "去重后数据";
                        adExport.BGFWPath = afterTreatmentFolder;
                        adExport.OutputExcelPath = bgfwpath.Text;
                        adExport.JCSJPath = "";
                        adExport.JCSJName = "";
                        adExport.JCSJExcelName = "";
                        adExport.JCSJExcelPath = "";
                        ListData.Add(adExport);
                    }
                }
                else
                {
                    //获取文件夹及子文件夹下的所有shp文件的全名
                    allfiles = Directory.GetFiles(dirPath, "*.shp", SearchOption.AllDirectories);
                    filePaths.AddRange(allfiles);
                    // With no shapefile, ListData stays empty and the Excel and geodatabase
                    // matching below is skipped.
                    if (allfiles.Length == 0) return;

                    fi = new FileInfo(filePaths[0]);
                    IWorkspaceFactory pFWorkSpaceFactory3 = new ShapefileWorkspaceFactoryClass();
                    IWorkspace ipWorkspace = pFWorkSpaceFactory3.OpenFromFile(fi.DirectoryName, 0);
                    IFeatureWorkspace pFWks2 = ipWorkspace as IFeatureWorkspace;
                    ifc = pFWks2.OpenFeatureClass(fi.Name.Replace(".shp", ""));
                    if (ifc == null) return;

                    YuJieXZQDM = GetLayerUniqueFieldValueByDataStatistics(ifc, "xzqdm");
                    YuJieXZQDM = FilterateXZQ(YuJieXZQDM);

                    foreach (string xzqdm in YuJieXZQDM)
                    {
                        var adExport = new AnalysisExport();
                        // ResultType is the extension with its dot, .shp. InitData therefore uses
                        // the shapefile factory on ParentFolder and strips .shp from FileName.
                        adExport.ParentFolder = fi.DirectoryName;
                        adExport.FileName = fi.Name;
                        adExport.IsChecked = false;
                        adExport.XZQDM = xzqdm;
                        adExport.ResultType = fi.Extension;
                        adExport.FullName = fi.FullName;
                        adExport.BGFWName = fi.Name;
                        adExport.BGFWPath = fi.FullName;
                        adExport.OutputExcelPath = bgfwpath.Text;
                        adExport.JCSJPath = "";
                        adExport.JCSJName = "";
                        adExport.JCSJExcelName = "";
                        adExport.JCSJExcelPath = "";
                        ListData.Add(adExport);
                    }
                }

                filePaths.Clear();
                // Per-county summary files are matched by the first six characters of the name
                // after every ( is removed. For example, both (123456)... and 123456... match code
                // 123456. Find returns the first entry with that code.
                allfiles = Directory.GetFiles(dirPath, "*土地利用现状分类面积汇总表.xlsx", SearchOption.AllDirectories);
                filePaths.AddRange(allfiles);
                foreach (string filePath in filePaths)
                {
                    fi = new FileInfo(filePath);
                    var ae = ListData.Find(x => x.XZQDM == fi.Name.Replace("(", "").Substring(0, 6));
                    if (ae != null)
                    {
                        ae.JCSJExcelName = fi.Name;
                        ae.JCSJExcelPath = fi.FullName;
                    }
                }



                filePaths.Clear();
                // The shared summary file is read only when exactly one file name starts with the
                // summary title. Any entry whose code appears in the first sheet's third column
                // gets that file, which overrides a per-county match made above. Zero files, or
                // several, leave the entries unchanged.
                allfiles = Directory.GetFiles(dirPath, "土地利用现状分类面积汇总表*.xlsx", SearchOption.AllDirectories);
                filePaths.AddRange(allfiles);


                if (filePaths.Count == 1)
                {
                    try
                    {
                        FileInfo summaryFile = new FileInfo(filePaths[0]);

                        using (var stream = File.Open(summaryFile.FullName, FileMode.Open, FileAccess.Read))
                        {
                            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                            {
                                // AsDataSet names the columns Column0, Column1 and so on, so the
                                // column2 filter below reads the third column.
                                DataSet result = reader.AsDataSet();
                                //判断sheet1区域数据是否为空
                                DataTable dt = result.Tables[0];
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    foreach (var ad in ListData)
                                    {
                                        // EscapeQuote doubles apostrophes, so the code stays
                                        // inside the quoted literal of the filter expression.
                                        DataRow[] r = dt.Select("column2='" + EscapeQuote(ad.XZQDM) + "' ");

                                        if (r != null && r.Length != 0)
                                        {
                                            ad.JCSJExcelName = summaryFile.Name;
                                            ad.JCSJExcelPath = summaryFile.FullName;
                                        }
                                    }
                                }
                            }
                        }

                    }

                    catch (Exception ex)
                    {
                        LogAPI.Debug("读取Excel数据异常：" + ex.Message);
                        LogAPI.Debug("读取Excel数据异常：" + ex.StackTrace);
                    }
                }

                filePaths.Clear();
                // Checked-data geodatabases are folders ending in .gdb, matched on the first six
                // characters of their name. A shorter name throws and ends the scan in the outer
                // catch. When several folders match one code, the last one found wins.
                string[] alldirs = Directory.GetDirectories(dirPath, "*.gdb", SearchOption.AllDirectories);
                filePaths.AddRange(alldirs);
                foreach (string filePath in filePaths)
                {
                    fi  = new FileInfo(filePath);
                    var ae = ListData.Find(x => x.XZQDM == fi.Name.Substring(0, 6));
                    if (ae != null)
                    {
                        ae.JCSJName = fi.Name;
                        ae.JCSJPath = fi.FullName;

                        // IsChecked is set only here, after the Excel matching. An entry starts
                        // ticked only when its source, summary Excel and geodatabase were all
                        // found.
                        if (!string.IsNullOrEmpty(ae.JCSJName) && !string.IsNullOrEmpty(ae.BGFWName) && !string.IsNullOrEmpty(ae.JCSJExcelName))
                        {
                            ae.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("读取文件异常：" + ex.Message);
                LogAPI.Debug("读取文件异常：" + ex.StackTrace);
                MessageHelper.ShowError("读取文件异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Builds ListData from every shapefile under dirPath, one entry per file, and takes the
        /// county code from the first six characters of the file name. A name shorter than six
        /// characters throws and stops the scan in the outer catch. Excel and geodatabase matching
        /// follow the same rules as FindFile_Single.
        /// </summary>
        public void FindmultipleFile(string dirPath)
        {
            ListData = new List<AnalysisExport>();
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            try
            {
                List<string> filePaths = new List<string>();
                //获取文件夹及子文件夹下的所有shp文件的全名
                string[] allfiles = Directory.GetFiles(dirPath, "*.shp", SearchOption.AllDirectories);
                filePaths.AddRange(allfiles);

                foreach (string filePath in filePaths)
                {
                    FileInfo fi = new FileInfo(filePath);
                    var adExport = new AnalysisExport();
                    adExport.ParentFolder = fi.DirectoryName;
                    adExport.FileName = fi.Name;
                    // Size is shown in megabytes rounded to two places; for example, 1,572,864
                    // bytes gives 1.5MB.
                    if (fi.FullName.EndsWith(".gdb"))
                        adExport.FileSize = string.Format("{0}MB", Math.Round(Convert.ToDouble(GetDirectoryLength(fi.FullName)) / 1024 / 1024, 2));
                    else
                        adExport.FileSize = string.Format("{0}MB", Math.Round(Convert.ToDouble(fi.Length) / 1024 / 1024, 2));
                    adExport.IsChecked = false;
                    adExport.XZQDM = fi.Name.Substring(0, 6);

                    adExport.ResultType = fi.Extension;
                    adExport.FullName = fi.FullName;
                    adExport.BGFWName = fi.Name;
                    adExport.BGFWPath = fi.FullName;
                    adExport.OutputExcelPath = bgfwpath.Text;
                    adExport.JCSJPath = "";
                    adExport.JCSJName = "";
                    adExport.JCSJExcelName = "";
                    adExport.JCSJExcelPath = "";
                    // Each registered code is shortened by removing occurrences of 00, so 510000
                    // becomes 51. The file is skipped if its code fails to start with any one of
                    // the shortened codes. With several registered codes, a file is kept only when
                    // its code starts with all of them.
                    List<string> codeList = RunIDService2.Instance.Codes;

                    bool IsisOk = false;

                    foreach (var item in codeList)
                    {
                        string xzqdm6 = item.Replace("00", "").Replace("00", "");

                        if (!adExport.XZQDM.StartsWith(xzqdm6))
                        {
                            IsisOk = true;
                            break;
                        }
                    }

                    if (IsisOk)
                    {
                        continue;
                    }

                    ListData.Add(adExport);
                }
                filePaths.Clear();
                // This repeats the name-based matching in FindFile_Single. It only fills paths on
                // existing entries and never adds new ones.
                allfiles = Directory.GetFiles(dirPath, "*土地利用现状分类面积汇总表.xlsx", SearchOption.AllDirectories);
                filePaths.AddRange(allfiles);


                foreach (string filePath in filePaths)
                {
                    FileInfo fi = new FileInfo(filePath);
                    var ae = ListData.Find(x => x.XZQDM == fi.Name.Replace("(", "").Substring(0, 6));
                    if (ae != null)
                    {
                        ae.JCSJExcelName = fi.Name;
                        ae.JCSJExcelPath = fi.FullName;
                    }
                }



                filePaths.Clear();
                allfiles = Directory.GetFiles(dirPath, "土地利用现状分类面积汇总表*.xlsx", SearchOption.AllDirectories);
                filePaths.AddRange(allfiles);


                if (filePaths.Count == 1)
                {
                    try
                    {
                        FileInfo summaryFile = new FileInfo(filePaths[0]);

                        using (var stream = File.Open(summaryFile.FullName, FileMode.Open, FileAccess.Read))
                        {
                            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                            {
                                DataSet result = reader.AsDataSet();
                                //判断sheet1区域数据是否为空
                                DataTable dt = result.Tables[0];
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    foreach (var ad in ListData)
                                    {
                                        DataRow[] r = dt.Select("column2='"+EscapeQuote(ad.XZQDM)+"' ");

                                        if (r!=null&&r.Length!=0)
                                        {
                                            ad.JCSJExcelName = summaryFile.Name;
                                            ad.JCSJExcelPath = summaryFile.FullName;
                                        }
                                    }
                                }
                            }
                        }

                    }

                    catch (Exception ex)
                    {
                        LogAPI.Debug("读取Excel数据异常：" + ex.Message);
                        LogAPI.Debug("读取Excel数据异常：" + ex.StackTrace);
                    }
                }

                filePaths.Clear();
                string[] alldirs = Directory.GetDirectories(dirPath, "*.gdb", SearchOption.AllDirectories);
                filePaths.AddRange(alldirs);
                foreach (string filePath in filePaths)
                {
                    FileInfo fi = new FileInfo(filePath);
                    var ae = ListData.Find(x => x.XZQDM == fi.Name.Substring(0, 6));
                    if (ae != null)
                    {
                        ae.JCSJName = fi.Name;
                        ae.JCSJPath = fi.FullName;

                        if (!string.IsNullOrEmpty(ae.JCSJName) && !string.IsNullOrEmpty(ae.BGFWName) && !string.IsNullOrEmpty(ae.JCSJExcelName))
                        {
                            ae.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("读取登记文件异常：" + ex.Message);
                LogAPI.Debug("读取登记文件异常：" + ex.StackTrace);
                MessageHelper.ShowError("读取登记文件异常：" + ex.Message);
            }
        }


        /// <summary>
        /// 去掉竞争区和预界定重叠后的行政区集合中不包含在作业登记中的行政区。
        /// </summary>
        /// <param name="xzqdms"></param>
        /// <returns></returns>
        private List<string> FilterateXZQ(List<string> xzqdms)
        {
            try
            {
                // Works on the caller's list: codes are removed from xzqdms itself, and that same
                // list is returned. A code is recorded once for each registered prefix it lacks,
                // and Remove drops one occurrence per call. Example: a registered 510000 gives
                // prefix 51, so 510104 stays and 520102 is removed. With no registered codes
                // nothing is removed.
                List<string> codeList = RunIDService2.Instance.Codes;

                List<string> cannotanalysis = new List<string>();

                foreach (var x in xzqdms)
                {
                    foreach (var item in codeList)
                    {
                        string xzqdm6 = item.Replace("00", "").Replace("00", "");

                        if (!x.StartsWith(xzqdm6))
                        {
                            cannotanalysis.Add(x);
                        }
                    }
                }

                if (cannotanalysis.Count > 0)
                {
                    foreach (var ca in cannotanalysis)
                    {
                        xzqdms.Remove(ca);
                    }
                }
                return xzqdms;
            }
            catch (Exception ex)
            {
                LogAPI.Debug("FilterateXZQ异常：" + ex.Message);
                LogAPI.Debug("FilterateXZQ异常：" + ex.StackTrace);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the total size in bytes of all files under dirPath, recursing into every
        /// subfolder, or -1 when the path does not exist.
        /// </summary>
        public static long GetDirectoryLength(string dirPath)
        {
            //判断给定的路径是否存在,如果不存在则退出
            if (!Directory.Exists(dirPath))
                return -1;

            long len = 0;
            //定义一个DirectoryInfo对象
            DirectoryInfo di = new DirectoryInfo(dirPath);
            //通过GetFiles方法,获取di目录中的所有文件的大小
            foreach (FileInfo fi in di.GetFiles())
            {
                len += fi.Length;
            }

            //获取di中所有的文件夹,并存到一个新的对象数组中,以进行递归
            DirectoryInfo[] dis = di.GetDirectories();

            if (dis.Length > 0)
            {
                for (int i = 0; i < dis.Length; i++)
                {
                    len += GetDirectoryLength(dis[i].FullName);
                }
            }

            return len;
        }

        /// <summary>
        /// 转义查询条件中的单引号
        /// </summary>
        private static string EscapeQuote(string value)
        {
            // Example: a'b becomes a''b, which is the form where clauses and DataTable filters use
            // for a literal apostrophe. Null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// When the box is ticked, rescans the chosen folder in single-file mode. The placeholder
        /// text used by btn_overlap_Click is excluded.
        /// </summary>
        private void cbSingle_Checked(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(bgfwpath.Text) &&bgfwpath.Text!= "矢量数据中包含多个区县的变更范围，请先勾选下方复选框")
            {
                FindFile_Single(bgfwpath.Text);
                gvCtrl.ItemsSource = ListData;
            }
        }

        /// <summary>
        /// Runs the analysis for every checked entry. It validates the input, prepares each county
        /// on the UI thread and queues the processing on ThreadManager with limited concurrency. It
        /// then blocks until all work items finish, and only then closes the loading indicator.
        /// </summary>
        private void btn_oK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region 数据校验
                if (ListData == null || ListData.Count == 0)
                {
                    MessageHelper.ShowTips("请先选择需要分析的数据.");
                    return;
                }

                // A stage selection is required except in DLTBGXGC mode, whose preparation has no
                // stage filter. InitData relies on this because it cuts the last character off the
                // stage list, and an empty list would fail there.
                if (RelatedCombox.SelectedItems.Count == 0&&DLTBGXGC.IsChecked!=true)
                {
                    MessageHelper.ShowTips("请先选择数据阶段.");
                    return;
                }
                #endregion

                btn_oK.IsEnabled = false;
                btn_nO.IsEnabled = false;

                int Count = 0;
                LoadingHelper.ShowLoading(this, "正在进行分析", 0f, 0f);



                // All checked entries are marked as waiting before any is started, so the grid
                // shows the whole queue at once.
                foreach (var item in ListData)
                {
                    if (!item.IsChecked)
                        continue;
                    item.Prompt = "等待分析……";
                }

                foreach (var item in ListData)
                {
                    if (!item.IsChecked)
                        continue;

                    // An entry without a change source, a summary Excel or a checked-data
                    // geodatabase gets a message and is not queued.
                    if (string.IsNullOrEmpty(item.BGFWName) || string.IsNullOrEmpty(item.JCSJExcelName) || string.IsNullOrEmpty(item.JCSJPath))
                    {
                        item.Prompt = "缺少数据，无法进行分析……";
                        continue;
                    }

                    try
                    {
                        LoadingHelper.UpdateMsg(this, "【" + item.XZQDM + "】正在生成变更成果，请稍后...");

                        ThreadParam threadParm = new ThreadParam()
                        {
                            ThreadName = item.XZQDM,
                            analysisExport = item,
                        };
                        // Runs on the UI thread and may return null when the county has no change
                        // features; ExecuteBG then returns at once and CompleteCallBack leaves the
                        // status as is.
                        CustomIDGParm param = DLTBGXGC.IsChecked == true ? InitData_DLTBGXGC(threadParm) : DLTBGX.IsChecked == true ? InitData_DLTBGX(threadParm) : InitData(threadParm);
                        // The status is set once preparation has succeeded. CompleteCallBack later
                        // replaces it with the worker's result.
                        item.Prompt = "正在分析……";
                        // ExecuteBG runs with param on a worker. CompleteCallBack expects the same
                        // CustomIDGParm and copies its ErrorMessage into the entry's Prompt.
                        ThreadManager.Instance.QueueUserWorkItem(ExecuteBG, param, CompleteCallBack, 10000);
                        Count++;

                        // Throttle: items are queued until Count reaches ProcessorCount - 2. The
                        // loop then spins until fewer than two items are active and restarts Count
                        // from that active count. On 8 processors the sixth item triggers the
                        // wait. On 2 processors the threshold is 0, so the loop waits after every
                        // item.
                        if (Count < Environment.ProcessorCount - 2)
                            continue;

                        while (ThreadManager.Instance.ActiveCount >= 2)
                        {
                        }
                        Count = ThreadManager.Instance.ActiveCount;
                    }
                    catch (Exception ex)
                    {
                        // If preparing one county fails, the message goes into its Prompt and
                        // nothing is queued for it. The loop then moves on.
                        item.Prompt = ex.Message;
                        continue;
                    }
                }

                // Waits for every queued item, so the final message means all counties have
                // finished, whether or not they succeeded.
                while (ThreadManager.Instance.ActiveCount > 0)
                {
                }
                LoadingHelper.CloseLoading(this);
                MessageHelper.ShowTips("分析完成。");
            }
            catch (Exception ex)
            {
                LoadingHelper.CloseLoading(this);
                LogAPI.Debug("地类图斑数据提取失败" + ex.Message);
                LogAPI.Debug("地类图斑数据提取失败" + ex.StackTrace);
                MessageHelper.ShowError("地类图斑数据提取失败：" + ex.Message);
            }
            finally
            {
                this.btn_oK.IsEnabled = true;
                this.btn_nO.IsEnabled = true;
            }

        }

        /// <summary>
        /// Shows the worker's outcome in the grid. ErrorMessage holds the ExeGPForProces2 text when
        /// that text contained Err, or 完成 once the statistics were written.
        /// </summary>
        public void CompleteCallBack(object obj)
        {
            try
            {

                if (obj == null)
                    return;

                CustomIDGParm customIDGParm = obj as CustomIDGParm;

                customIDGParm.analysisExport.Prompt = customIDGParm.ErrorMessage;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Prepares one county in the default mode. It opens the change source named by the entry
        /// and builds a fresh work folder of template databases under
        /// OutputExcelPath\Temp\&lt;code&gt;. It loads that county's change features into DLTBBG of
        /// BGDB.gdb, with dlbm taken from the TBLX mapping. It then saves a .KBG project and
        /// returns the processing parameters. It returns null when DLTBBG ends up empty.
        /// </summary>
        private CustomIDGParm InitData(object pThreadParm)
        {
            IFeatureClass RelatedFeatureClass = null;//变更库中的变更图斑
            IFeatureClass bgfwFeatureClass = null;//临时库中的变更图斑
            IFeatureLayer dltb_FeatureLayer = null;//检查数据成果库地类图斑图层
            IFeatureClass dlbl_FeatureClass = null;
            IWorkspace iWorkSpace_bgfw = null;
            IWorkspaceAPI dltb_iWorkSpaceAPI = null;//检查数据成果库工作空间
            IWorkspaceAPI BGworkSpace = null;
            IWorkspaceAPI temptBGDBworkSpace = null;
            IWorkspaceAPI zldb_iWorkSpaceAPI = null;
            IFeatureLayer erase_VacantLand_FeatureLayer = null;
            IFeatureLayer area_MergeFeatureLayer = null;
            IFeatureLayer bgfwFeatureLayer = null;//变更图斑对应图层
            IFeatureLayer erase_framework_FeatureLayer = null;
            GPParamClass gpParam = null;

            // One filter object is reused for all where clauses in this method, and each
            // assignment replaces the previous clause.
            IQueryFilter iQueryFilter = new QueryFilterClass();

            try
            {
                ThreadParam threadParm = pThreadParm as ThreadParam;

                AnalysisExport ae = threadParm.analysisExport;

                #region 矢量变更范围工作空间初始化

                IWorkspaceFactory pFWorkSpaceFactory3 = new ShapefileWorkspaceFactoryClass();

                // ResultType gdb marks the dissolved AfterTreatment source from FindFile_Single.
                // Any other value opens ParentFolder as a shapefile folder.
                iWorkSpace_bgfw = ae.ResultType == "gdb" ? new WorkspaceAPI(ae.ParentFolder, WorkspaceTypeEnum.ESRIFILEGDB).CurrentWorkspace : pFWorkSpaceFactory3.OpenFromFile(ae.ParentFolder, 0);
                IFeatureWorkspace pFWks2 = iWorkSpace_bgfw as IFeatureWorkspace;

                // .shp is stripped from shapefile names. The gdb FileName AfterTreatment has no
                // suffix and passes through unchanged.
                dlbl_FeatureClass = pFWks2.OpenFeatureClass(ae.FileName.Replace(".shp", ""));

                #endregion

                #region 矢量差分临时库初始化

                // Each county gets its own work folder, so parallel workers share no databases. An
                // existing folder is emptied first, and files that cannot be deleted are
                // overwritten by the copies below.
                string ExportPrivewTempFileFolder = ae.OutputExcelPath + "\\Temp\\" + ae.XZQDM;

                if (!Directory.Exists(ExportPrivewTempFileFolder))
                {
                    Directory.CreateDirectory(ExportPrivewTempFileFolder);
                }
                else
                {
                    try
                    {
                        ClearDirectory(ExportPrivewTempFileFolder);
                    }
                    catch (Exception ex) { }
                }

                
                // The checked-data geodatabase supplies the spatial reference for each new
                // database and, on the czc20x path, the CZCDYD layer.
                dltb_iWorkSpaceAPI = new WorkspaceAPI(ae.JCSJPath, WorkspaceTypeEnum.ESRIFILEGDB, true);
                dltb_FeatureLayer = new FeatureLayerClass { FeatureClass = dltb_iWorkSpaceAPI.OpenFeatureClass("DLTB").FeatureClass };
                // DirectoryCopy nests the template under the target, giving <work>\BGDB.gdb.
                // ZLDB.gdb and NMDB.gdb follow the same pattern.
                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGDB.gdb", ExportPrivewTempFileFolder);
            
                string BgdglPath = System.IO.Path.Combine(ExportPrivewTempFileFolder, "BGDB.gdb");
               
                BGworkSpace = new WorkspaceAPI(BgdglPath, WorkspaceTypeEnum.ESRIFILEGDB, true);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(BGworkSpace.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "ZLDB.gdb", ExportPrivewTempFileFolder);
                string ZLDBPath = System.IO.Path.Combine(ExportPrivewTempFileFolder, "ZLDB.gdb");
                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "NMDB.gdb", ExportPrivewTempFileFolder);
                string NMDBPath = System.IO.Path.Combine(ExportPrivewTempFileFolder, "NMDB.gdb");

                zldb_iWorkSpaceAPI = new WorkspaceAPI(ZLDBPath, WorkspaceTypeEnum.ESRIFILEGDB, true);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(zldb_iWorkSpaceAPI.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGTJ.sqlite", ExportPrivewTempFileFolder);
                // The SQLite statistics file and the GDLX config are copied with overwrite next to
                // the project file. ExecuteBG later opens BGTJ.sqlite from the project file's
                // directory.
                System.IO.File.Copy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGTJ.sqlite", ExportPrivewTempFileFolder + "\\BGTJ.sqlite", true);
                System.IO.File.Copy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BG_GDLXConfig.xml", ExportPrivewTempFileFolder + "\\BG_GDLXConfig.xml", true);

                // This is DLTBBG of the project BGDB.gdb. It receives the final features and is
                // the class checked for emptiness before returning.
                RelatedFeatureClass = BGworkSpace.OpenFeatureClass("DLTBBG").FeatureClass;

                string rows = string.Empty;

                // Builds the quoted stage list with a trailing comma, such as '1','2', followed by
                // a comma. Each filter below removes the last comma with Substring, leaving
                // '1','2'.
                foreach (var item in RelatedCombox.SelectedItems.ToList())
                {
                    var ti = item as TestData;
                    rows += "'" + ti.ItemType + "',";
                }

                // A second BGDB.gdb under \temp holds the intermediate classes, so the project
                // DLTBBG receives only the final features.
                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGDB.gdb", ExportPrivewTempFileFolder + "\\temp");
                string temptBGDB = System.IO.Path.Combine(ExportPrivewTempFileFolder + "\\temp", "BGDB.gdb");

                temptBGDBworkSpace = new WorkspaceAPI(temptBGDB, WorkspaceTypeEnum.ESRIFILEGDB, true);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(temptBGDBworkSpace.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                #endregion

                //图层重塑
                IFeatureClassAPI tempFeatureClass = temptBGDBworkSpace.OpenFeatureClass("DLTBBG");


                //是否导出重叠数据创建临时图层
                if (overlap.IsChecked == true)
                {
                    // Overlap mode: the sjdrly 1 and 2 features of this county and the selected
                    // stages are copied into two new polygon classes. Both classes go in the temp
                    // DLTBBG feature dataset. They are repaired, unioned with tolerance 0.0001 and
                    // dissolved into AfterTreatment.
                    IFeatureClassAPI createTempFeatureClass1 = temptBGDBworkSpace.CreateFeatureClass("sjdrly1", tempFeatureClass.FeatureClass.FeatureDataset, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, esriGeometryType.esriGeometryPolygon, dlbl_FeatureClass.Fields);

                    IFeatureClassAPI createTempFeatureClass2 = temptBGDBworkSpace.CreateFeatureClass("sjdrly2", tempFeatureClass.FeatureClass.FeatureDataset, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, esriGeometryType.esriGeometryPolygon, dlbl_FeatureClass.Fields);

                    IFeatureClassAPI jcsjdlbl = new FeatureClassAPI(dlbl_FeatureClass);//变更范围图斑要素类API

                    // Example for code 123456 with stages 1 and 2: sdxz = '3' and nodeid
                    // in('1','2') and xzqdm='123456' and sjdrly='1'.
                    iQueryFilter.WhereClause = "sdxz = '3' and nodeid in(" + rows.Substring(0, rows.Length - 1) + ") and xzqdm='" + EscapeQuote(ae.XZQDM) + "' and sjdrly='1' ";

                    jcsjdlbl.FcToFc(createTempFeatureClass1.FeatureClass, iQueryFilter, true);

                    // RepairGeo passes delete_null TRUE, so features with empty geometry are
                    // removed before the union.
                    RepairGeo(createTempFeatureClass1.FeatureClass);

                    iQueryFilter.WhereClause = "sdxz = '3' and nodeid in(" + rows.Substring(0, rows.Length - 1) + ") and xzqdm='" + EscapeQuote(ae.XZQDM) + "' and sjdrly='2' ";

                    jcsjdlbl.FcToFc(createTempFeatureClass2.FeatureClass, iQueryFilter, true);

                    RepairGeo(createTempFeatureClass2.FeatureClass);


                    gpParam = new GPParamClass()
                    {
                        FirstFeatureLayer = new FeatureLayerClass { FeatureClass = createTempFeatureClass1.FeatureClass, Name = "sjdrly1" },
                        SecondFeatureLayer = new FeatureLayerClass { FeatureClass = createTempFeatureClass2.FeatureClass, Name = "sjdrly2" },
                        OutFeatureClassPath = temptBGDB + "\\UnionLayer",
                        IsGetOutPutFeature = true,
                        GPType = EnumGPType.unionGP
                    };

                    GeoprocessorHelper.UnionAnalysis(gpParam, ref area_MergeFeatureLayer, "0.0001");


                    gpParam = new GPParamClass()
                    {
                        FirstFeatureLayer = area_MergeFeatureLayer,
                        OutFeatureClassPath = temptBGDB + "\\AfterTreatment",
                        IsGetOutPutFeature = true,
                        GPType = EnumGPType.DissolveGeo
                    };
                    GPHelper.Instance.ExeGPForProces(gpParam, ref erase_VacantLand_FeatureLayer);

                    // From here on, dlbl_FeatureClass refers to the dissolved class, and the later
                    // copy steps read from it.
                    dlbl_FeatureClass = erase_VacantLand_FeatureLayer.FeatureClass;
                }

                //根据输入要素创建临时文件
                if (czc20x.IsChecked== true)
                {
                    bgfwFeatureClass = temptBGDBworkSpace.OpenFeatureClass("DLTBBG").FeatureClass;

                    // Without overlap, the county and stage filter is applied here. With overlap,
                    // the dissolved class already holds only this county's filtered features, so
                    // every row is taken.
                    if (overlap.IsChecked == false)
                        iQueryFilter.WhereClause = "sdxz = '3' and nodeid in(" + rows.Substring(0, rows.Length - 1) + ") and xzqdm='" + EscapeQuote(ae.XZQDM) + "' ";
                    else
                        iQueryFilter.WhereClause = "1=1";

                    // This first pass writes into the temp DLTBBG, not the project one, and fills
                    // only dlbm and the shape.
                    BGFWFcToFc_0813(dlbl_FeatureClass, bgfwFeatureClass, iQueryFilter);

                    if (bgfwFeatureClass.FeatureCount(null) == 0)
                        return null;

                    string templateGDB = Path.Combine(SysAppPath.GetCurrentAppPath(), "Template", "TempGDB.gdb");

                    #region 新建文件夹BGTB_CZCDYD,复制临时GDB,与城镇村等用地联合

                    // The union output goes to its own geodatabase under <work>\BGTB_CZCDYD, made
                    // from the TempGDB template.
                    string dataPath = Path.Combine(ExportPrivewTempFileFolder, "BGTB_CZCDYD");
                    if (!Directory.Exists(dataPath))
                    {
                        Directory.CreateDirectory(dataPath);
                    }

                    string czcdydGdbPath = Path.Combine(dataPath, "BGTB_CZCDYD.gdb");
                    // CopyDirectory copies the template's contents into BGTB_CZCDYD.gdb itself.
                    // The union then writes its class BGTB_CZCDYD inside it.
                    CopyDirectory(templateGDB, czcdydGdbPath, true);
                    string BGTB_CZCDYD = Path.Combine(czcdydGdbPath, "BGTB_CZCDYD");
                    //临时图层
                    bgfwFeatureLayer = new FeatureLayerClass { FeatureClass = bgfwFeatureClass, Name = "变更图斑" };

                    // 获取CZCDYD
                    erase_framework_FeatureLayer = new FeatureLayerClass { FeatureClass = dltb_iWorkSpaceAPI.OpenFeatureClass("CZCDYD").FeatureClass, Name = "城镇村" };

                    gpParam = new GPParamClass()
                    {
                        FirstFeatureLayer = bgfwFeatureLayer,
                        SecondFeatureLayer = erase_framework_FeatureLayer,
                        OutFeatureClassPath = BGTB_CZCDYD,
                        IsGetOutPutFeature = true,
                        GPType = EnumGPType.unionGP
                    };
                    // Unions the change layer with the checked data's CZCDYD. The result is then
                    // dissolved into BGTB_Multipart.
                    GPHelper.Instance.ExeGPForProces(gpParam, ref area_MergeFeatureLayer);

                    erase_VacantLand_FeatureLayer = null;
                    gpParam = new GPParamClass()
                    {
                        FirstFeatureLayer = area_MergeFeatureLayer,
                        OutFeatureClassPath = czcdydGdbPath + "\\BGTB_Multipart",
                        IsGetOutPutFeature = true,
                        GPType = EnumGPType.DissolveGeo
                    };
                    GPHelper.Instance.ExeGPForProces(gpParam, ref erase_VacantLand_FeatureLayer);
                    #endregion
                    // This is the final copy into the project DLTBBG. FID_DLTBBG <> -1 keeps only
                    // the union pieces that came from the change layer. SHAPE_Area > 1 drops
                    // pieces of area 1 or less, in the data's units. BGFcToFc then fills DLBM,
                    // GDLX, ZZSXDM and CZCSXM.
                    BGFcToFc(erase_VacantLand_FeatureLayer.FeatureClass, RelatedFeatureClass, new QueryFilterClass { WhereClause = " FID_DLTBBG<>-1 and SHAPE_Area>1 " });
                }
                else
                {
                    // On the default path only the county filter is used, with no stage filter.
                    // Features go straight into the project DLTBBG.
                    iQueryFilter.WhereClause = "xzqdm='" + EscapeQuote(ae.XZQDM) + "' ";
                    //变更范围图斑导出到变更库的DLTBBG表
                    BGFWFcToFc_0813(dlbl_FeatureClass, RelatedFeatureClass, iQueryFilter);
                }

                // This check covers both paths. On the czc20x path the temp check above has
                // already returned null for a county with no change features.
                if (RelatedFeatureClass.FeatureCount(null) == 0)
                    return null;

                CustomIDGParm param = new CustomIDGParm();
                IDGParameter parameter = new IDGParameter();
                ProjectInfo pProj = new ProjectInfo();

                pProj.CODE = ae.XZQDM;
                pProj.ProjDir = ExportPrivewTempFileFolder;
                pProj.ProjName = ae.XZQDM;
                pProj.ProjSuffix = ".KBG";
                pProj.ZLDatabase = ZLDBPath;
                pProj.BGDatabase = BgdglPath;
                pProj.NMDatabase = NMDBPath;
                pProj.JCKPath = ae.JCSJPath;
                // StrProjInfo below is set to <work>\<code>.KBG. ExecuteBG takes the work folder
                // from that path's directory.
                pProj.Save();


                parameter.StrProjInfo = System.IO.Path.Combine(pProj.ProjDir, pProj.ProjName + pProj.ProjSuffix);
                // In this mode every flag except ExeGDDB is true. InitData_DLTBGXGC turns off
                // everything except ExeZLHZ.
                parameter.ExeDLTB = true;
                parameter.AllowPDFZ = true;
                parameter.AllowUnion = true;
                parameter.AutoCalcGDKCSX = true;
                parameter.AutoSetGDLX = true;
                parameter.ExeGDDB = false;
                parameter.ExeZLHZ = true;
                param.analysisExport = ae;
                param.PressParameter = parameter;


                return param;
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex.Message);
                LogAPI.Debug(ex.StackTrace);
                throw ex;
            }
            finally
            {
                // dlbl_FeatureClass may by now hold the dissolved overlap class, and whichever
                // class it holds is released.
                if (dlbl_FeatureClass != null)
                    Marshal.ReleaseComObject(dlbl_FeatureClass);
                if (RelatedFeatureClass != null)
                    Marshal.ReleaseComObject(RelatedFeatureClass);
                if (bgfwFeatureLayer != null)
                    Marshal.ReleaseComObject(bgfwFeatureLayer);
                if (dltb_FeatureLayer != null)
                    Marshal.ReleaseComObject(dltb_FeatureLayer);
                if (iWorkSpace_bgfw != null)
                    Marshal.ReleaseComObject(iWorkSpace_bgfw);
                if (area_MergeFeatureLayer != null)
                    Marshal.ReleaseComObject(area_MergeFeatureLayer);
                if (erase_VacantLand_FeatureLayer != null)
                    Marshal.ReleaseComObject(erase_VacantLand_FeatureLayer);
                // The workspaces opened here are closed before the item is queued, and the
                // returned object holds only paths and flags.
                if (dltb_iWorkSpaceAPI != null)
                    dltb_iWorkSpaceAPI.CloseWorkspace(true);
                if (BGworkSpace != null)
                    BGworkSpace.CloseWorkspace(true);
                if (zldb_iWorkSpaceAPI != null)
                    zldb_iWorkSpaceAPI.CloseWorkspace(true);
                if (temptBGDBworkSpace != null)
                    temptBGDBworkSpace.CloseWorkspace(true);

            }
        }

        /// <summary>
        /// Prepares a county in DLTBGXGC mode. It builds the same work folder and copies this
        /// county's features into the DLTBGXGC class of ZLDB.gdb. The returned parameters enable
        /// only ExeZLHZ. There is no stage filter and no empty-result check, so a parameter object
        /// is always returned. No NMDB.gdb is created or referenced.
        /// </summary>
        private CustomIDGParm InitData_DLTBGXGC(object pThreadParm)
        {
            IFeatureClass dlbl_FeatureClass = null;
            IFeatureLayer dltb_FeatureLayer = null;

            IWorkspace iWorkSpace_bgfw = null;
            IWorkspaceAPI dltb_iWorkSpaceAPI = null;//检查数据成果库工作空间
            IWorkspaceAPI BGworkSpace = null;
            IWorkspaceAPI zldb_iWorkSpaceAPI = null;


            try
            {
                ThreadParam threadParm = pThreadParm as ThreadParam;

                AnalysisExport ae = threadParm.analysisExport;

                #region 矢量变更范围工作空间初始化

                IWorkspaceFactory pFWorkSpaceFactory3 = new ShapefileWorkspaceFactoryClass();

                iWorkSpace_bgfw = ae.ResultType == "gdb" ? new WorkspaceAPI(ae.ParentFolder, WorkspaceTypeEnum.ESRIFILEGDB).CurrentWorkspace : pFWorkSpaceFactory3.OpenFromFile(ae.ParentFolder, 0);
                IFeatureWorkspace pFWks2 = iWorkSpace_bgfw as IFeatureWorkspace;

                dlbl_FeatureClass = pFWks2.OpenFeatureClass(ae.FileName.Replace(".shp", ""));

                #endregion

                string ExportPrivewTempFileFolder = ae.OutputExcelPath + "\\Temp\\" + ae.XZQDM;

                if (!Directory.Exists(ExportPrivewTempFileFolder))
                {
                    Directory.CreateDirectory(ExportPrivewTempFileFolder);
                }
                else
                {
                    try
                    {
                        ClearDirectory(ExportPrivewTempFileFolder);
                    }
                    catch (Exception ex) { }
                }

                
                dltb_iWorkSpaceAPI = new WorkspaceAPI(ae.JCSJPath, WorkspaceTypeEnum.ESRIFILEGDB);
                dltb_FeatureLayer = new FeatureLayerClass { FeatureClass = dltb_iWorkSpaceAPI.OpenFeatureClass("DLTB").FeatureClass };
                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGDB.gdb", ExportPrivewTempFileFolder);
              
                string BgdglPath = System.IO.Path.Combine(ExportPrivewTempFileFolder, "BGDB.gdb");
               
                BGworkSpace = new WorkspaceAPI(BgdglPath, WorkspaceTypeEnum.ESRIFILEGDB);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(BGworkSpace.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "ZLDB.gdb", ExportPrivewTempFileFolder);
                string ZLDBPath = System.IO.Path.Combine(ExportPrivewTempFileFolder, "ZLDB.gdb");
              
              
                zldb_iWorkSpaceAPI = new WorkspaceAPI(ZLDBPath, WorkspaceTypeEnum.ESRIFILEGDB);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(zldb_iWorkSpaceAPI.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGTJ.sqlite", ExportPrivewTempFileFolder);
                System.IO.File.Copy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGTJ.sqlite", ExportPrivewTempFileFolder + "\\BGTJ.sqlite", true);
                System.IO.File.Copy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BG_GDLXConfig.xml", ExportPrivewTempFileFolder + "\\BG_GDLXConfig.xml", true);

                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGDB.gdb", ExportPrivewTempFileFolder + "\\temp");
                string temptBGDB = System.IO.Path.Combine(ExportPrivewTempFileFolder + "\\temp", "BGDB.gdb");

                IWorkspaceAPI temptBGDBworkSpace = new WorkspaceAPI(temptBGDB, WorkspaceTypeEnum.ESRIFILEGDB);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(temptBGDBworkSpace.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                //图层重塑
                IFeatureClassAPI tempFeatureClass = new FeatureClassAPI(dlbl_FeatureClass);
                // The target is the increment database's DLTBGXGC class, and FcToFc fills it with
                // the county's features filtered only by code.
                IFeatureClassAPI DLTBGXGC = zldb_iWorkSpaceAPI.OpenFeatureClass("DLTBGXGC");

                //变更范围图斑导出到增量库的DLTBGXGC表
                tempFeatureClass.FcToFc(DLTBGXGC.FeatureClass, new QueryFilterClass { WhereClause = "xzqdm='" + EscapeQuote(ae.XZQDM) + "'" }, true);

                CustomIDGParm param = new CustomIDGParm();
                IDGParameter parameter = new IDGParameter();
                ProjectInfo pProj = new ProjectInfo();

                pProj.CODE = ae.XZQDM;
                pProj.ProjDir = ExportPrivewTempFileFolder;
                pProj.ProjName = ae.XZQDM;
                pProj.ProjSuffix = ".KBG";
                pProj.ZLDatabase = ZLDBPath;
                pProj.BGDatabase =BgdglPath;
                pProj.JCKPath = ae.JCSJPath;
                pProj.Save();


                parameter.StrProjInfo = System.IO.Path.Combine(pProj.ProjDir, pProj.ProjName + pProj.ProjSuffix);
                parameter.ExeDLTB = false;
                parameter.AllowPDFZ = false;
                parameter.AllowUnion = false;
                parameter.AutoCalcGDKCSX = false;
                parameter.AutoSetGDLX = false;
                parameter.ExeGDDB = false;
                parameter.ExeZLHZ = true;
                param.analysisExport = ae;
                param.PressParameter = parameter;


                return param;
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex.Message);
                LogAPI.Debug(ex.StackTrace);
                throw ex;
            }
            finally
            {
                if (dlbl_FeatureClass != null)
                    Marshal.ReleaseComObject(dlbl_FeatureClass);
                if (dltb_FeatureLayer != null)
                    Marshal.ReleaseComObject(dltb_FeatureLayer);
                if (iWorkSpace_bgfw != null)
                    Marshal.ReleaseComObject(iWorkSpace_bgfw);
                if (dltb_iWorkSpaceAPI != null)
                    dltb_iWorkSpaceAPI.CloseWorkspace(true);
                if (BGworkSpace != null)
                    BGworkSpace.CloseWorkspace(true);
                if (zldb_iWorkSpaceAPI != null)
                    zldb_iWorkSpaceAPI.CloseWorkspace(true);

            }
        }
        /// <summary>
        /// Prepares a county in DLTBGX mode. It copies this county's change features into DLTBBG of
        /// the project BGDB.gdb by matching field names. There is no TBLX mapping, stage filter or
        /// union. It enables the same processing flags as InitData and has no empty-result check.
        /// </summary>
        private CustomIDGParm InitData_DLTBGX(object pThreadParm)
        {
            IFeatureClass dlbl_FeatureClass = null;

            IFeatureLayer dltb_FeatureLayer = null;
            IWorkspace iWorkSpace_bgfw = null;
            IWorkspaceAPI dltb_iWorkSpaceAPI = null;//检查数据成果库工作空间
            IWorkspaceAPI BGworkSpace = null;
            IWorkspaceAPI zldb_iWorkSpaceAPI = null;
          

            try
            {
                ThreadParam threadParm = pThreadParm as ThreadParam;

                AnalysisExport ae = threadParm.analysisExport;

                #region 矢量变更范围工作空间初始化

                IWorkspaceFactory pFWorkSpaceFactory3 = new ShapefileWorkspaceFactoryClass();

                iWorkSpace_bgfw = ae.ResultType == "gdb" ? new WorkspaceAPI(ae.ParentFolder, WorkspaceTypeEnum.ESRIFILEGDB).CurrentWorkspace : pFWorkSpaceFactory3.OpenFromFile(ae.ParentFolder, 0);
                IFeatureWorkspace pFWks2 = iWorkSpace_bgfw as IFeatureWorkspace;

                dlbl_FeatureClass = pFWks2.OpenFeatureClass(ae.FileName.Replace(".shp", ""));

                #endregion

                string ExportPrivewTempFileFolder = ae.OutputExcelPath + "\\Temp\\" + ae.XZQDM;

                if (!Directory.Exists(ExportPrivewTempFileFolder))
                {
                    Directory.CreateDirectory(ExportPrivewTempFileFolder);
                }
                else
                {
                    try
                    {
                        ClearDirectory(ExportPrivewTempFileFolder);
                    }
                    catch (Exception ex) { }
                }

                dltb_iWorkSpaceAPI = new WorkspaceAPI(ae.JCSJPath, WorkspaceTypeEnum.ESRIFILEGDB);
                dltb_FeatureLayer = new FeatureLayerClass { FeatureClass = dltb_iWorkSpaceAPI.OpenFeatureClass("DLTB").FeatureClass };
                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGDB.gdb", ExportPrivewTempFileFolder);
                string BgdglPath = Path.Combine(ExportPrivewTempFileFolder, "BGDB.gdb");
                BGworkSpace = new WorkspaceAPI(BgdglPath, WorkspaceTypeEnum.ESRIFILEGDB);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(BGworkSpace.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "ZLDB.gdb", ExportPrivewTempFileFolder);
                string ZLDBPath = Path.Combine(ExportPrivewTempFileFolder, "ZLDB.gdb");
                
                zldb_iWorkSpaceAPI = new WorkspaceAPI(ZLDBPath, WorkspaceTypeEnum.ESRIFILEGDB);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(zldb_iWorkSpaceAPI.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGTJ.sqlite", ExportPrivewTempFileFolder);
                System.IO.File.Copy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGTJ.sqlite", ExportPrivewTempFileFolder + "\\BGTJ.sqlite", true);
              System.IO.File.Copy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BG_GDLXConfig.xml", ExportPrivewTempFileFolder + "\\BG_GDLXConfig.xml", true);


                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "NMDB.gdb", ExportPrivewTempFileFolder);

                string NMDBPath = Path.Combine(ExportPrivewTempFileFolder, "NMDB.gdb");





                DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGDB.gdb", ExportPrivewTempFileFolder + "\\temp");
                string temptBGDB = System.IO.Path.Combine(ExportPrivewTempFileFolder + "\\temp", "BGDB.gdb");

                IWorkspaceAPI temptBGDBworkSpace = new WorkspaceAPI(temptBGDB, WorkspaceTypeEnum.ESRIFILEGDB);

                //投影和容差设置
                GeoDBAPI.SetGeoDatasetSpatialReference(temptBGDBworkSpace.CurrentWorkspace, (dltb_FeatureLayer.FeatureClass as IGeoDataset).SpatialReference, 0.0001);

                //图层重塑
                IFeatureClassAPI tempFeatureClass = new FeatureClassAPI(dlbl_FeatureClass);

                // A buffered insert cursor and one reused buffer write all the rows into the
                // project DLTBBG.
                IFeatureClassAPI DLTBBG = BGworkSpace.OpenFeatureClass("DLTBBG");
                var ipFeatureCursor = DLTBBG.FeatureClass.Insert(true);
                var ipFeatureBuffer = DLTBBG.FeatureClass.CreateFeatureBuffer();

                IFeature ipFeature = null;

                // This recycling search cursor is filtered only by county code, so ShapeCopy gives
                // each row its own geometry.
                var fc = tempFeatureClass.FeatureClass.Search(new QueryFilterClass() { WhereClause = "xzqdm='" + EscapeQuote(ae.XZQDM) + "'" }, true);

                while ((ipFeature = fc.NextFeature()) != null)
                {
                     ipFeatureBuffer.Shape = ipFeature.ShapeCopy;//创建要素
                    // Fields are matched by name against each source feature. A target field that
                    // is not editable, or whose name contains SHAPE, is skipped; the test is
                    // case-sensitive, so SHAPE_Length and SHAPE_Area are skipped too. A field
                    // absent from the source is also skipped and keeps the buffer's earlier value.
                    for (int a = 0; a < DLTBBG.FeatureClass.Fields.FieldCount; a++)
                    {
                        var FIELD = DLTBBG.FeatureClass.Fields.get_Field(a);

                        if (FIELD.Editable == false || FIELD.Name.Contains("SHAPE"))
                            continue;


                        string name = FIELD.Name;

                        int fieldIndex = ipFeature.Fields.FindField(name);


                        if (fieldIndex == -1)
                            continue;
                        ipFeatureBuffer.set_Value(a, ipFeature.get_Value(fieldIndex));//赋值
                    }


                    ipFeatureCursor.InsertFeature(ipFeatureBuffer);
                }

                // Flush writes the buffered rows. The cursor and buffer are released and the class
                // is closed before the project is saved.
                ipFeatureCursor.Flush();


                if (ipFeatureCursor != null)
                    Marshal.ReleaseComObject(ipFeatureCursor);
                if (ipFeature != null)
                    Marshal.ReleaseComObject(ipFeature);
                if (ipFeatureBuffer != null)
                    Marshal.ReleaseComObject(ipFeatureBuffer);
                DLTBBG.CloseFeatureClass();

                CustomIDGParm param = new CustomIDGParm();
                IDGParameter parameter = new IDGParameter();
                ProjectInfo pProj = new ProjectInfo();

                pProj.CODE = ae.XZQDM;
                pProj.ProjDir = ExportPrivewTempFileFolder;
                pProj.ProjName = ae.XZQDM;
                pProj.ProjSuffix = ".KBG";
                pProj.ZLDatabase = ZLDBPath;
                pProj.BGDatabase = BgdglPath;
                pProj.NMDatabase = NMDBPath;
                pProj.JCKPath = ae.JCSJPath;
                pProj.Save();


                parameter.StrProjInfo = System.IO.Path.Combine(pProj.ProjDir, pProj.ProjName + pProj.ProjSuffix);
                parameter.ExeDLTB = true;
                parameter.AllowPDFZ = true;
                parameter.AllowUnion = true;
                parameter.AutoCalcGDKCSX = true;
                parameter.AutoSetGDLX = true;
                parameter.ExeGDDB = false;
                parameter.ExeZLHZ = true;
                param.analysisExport = ae;
                param.PressParameter = parameter;


                return param;
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex.Message);
                LogAPI.Debug(ex.StackTrace);
                throw ex;
            }
            finally
            {
                if (dlbl_FeatureClass != null)
                    Marshal.ReleaseComObject(dlbl_FeatureClass);
                if (dltb_FeatureLayer != null)
                    Marshal.ReleaseComObject(dltb_FeatureLayer);
                if (iWorkSpace_bgfw != null)
                    Marshal.ReleaseComObject(iWorkSpace_bgfw);
                if (dltb_iWorkSpaceAPI != null)
                    dltb_iWorkSpaceAPI.CloseWorkspace(true);
                if (BGworkSpace != null)
                    BGworkSpace.CloseWorkspace(true);
                if (zldb_iWorkSpaceAPI != null)
                    zldb_iWorkSpaceAPI.CloseWorkspace(true);

            }
        }
        /// <summary>
        /// 修复几何拓扑
        /// </summary>
        /// <param name="pFc"></param>
        public void RepairGeo(IFeatureClass pFc)
        {
            // Runs the Repair Geometry tool in place on pFc with delete_null TRUE. On a failed
            // status or any exception, it throws a new exception carrying all the geoprocessor
            // messages in place of the caught one.
            Geoprocessor ipGp = new Geoprocessor();
            try
            {
                RepairGeometry repair = new RepairGeometry();
                repair.in_features = pFc;
                repair.delete_null = "TRUE";
                var result = ipGp.Execute(repair, null) as IGeoProcessorResult;
                if (result == null || result.Status != esriJobStatus.esriJobSucceeded)
                {
                    throw new Exception(ReturnMessages(ipGp));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ReturnMessages(ipGp));
            }
        }
        /// <summary> 
        /// 打印出所有消息 
        /// </summary> 
        /// <param name="gp"></param> 
        /// <returns></returns> 
        private string ReturnMessages(Geoprocessor gp)
        {
            // Each message is prefixed with $ and followed by two newlines. Messages A and B give
            // $A, two newlines, $B, two newlines. With no messages the result is empty.
            string message = "";
            if (gp.MessageCount > 0)
            {
                for (int Count = 0; Count <= gp.MessageCount - 1; Count++)
                {
                    message += "$" + gp.GetMessage(Count) + "\n\n";
                }
            }
            return message;
        }

        /// <summary>
        /// Copies the contents of SourcePath into DestinationPath recursively and creates folders
        /// as needed. A missing source does nothing. An existing file is replaced only when
        /// overwriteexisting is true; otherwise CopyTo throws. Trailing backslashes are added first
        /// so that names can be appended directly.
        /// </summary>
        public static void CopyDirectory(String SourcePath, String DestinationPath, bool overwriteexisting)
        {
            try
            {
                SourcePath = SourcePath.EndsWith(@"\") ? SourcePath : SourcePath + @"\";
                DestinationPath = DestinationPath.EndsWith(@"\") ? DestinationPath : DestinationPath + @"\";
                if (System.IO.Directory.Exists(SourcePath))
                {
                    if (!System.IO.Directory.Exists(DestinationPath))
                        System.IO.Directory.CreateDirectory(DestinationPath);
                    foreach (string fls in System.IO.Directory.GetFiles(SourcePath))
                    {
                        FileInfo flinfo = new FileInfo(fls);
                        flinfo.CopyTo(DestinationPath + flinfo.Name, overwriteexisting);
                    }
                    foreach (string drs in System.IO.Directory.GetDirectories(SourcePath))
                    {
                        DirectoryInfo drinfo = new DirectoryInfo(drs);
                        CopyDirectory(drs, DestinationPath + drinfo.Name, overwriteexisting);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Worker body for one county; a null parameter returns at once. It runs
        /// ProcesHelper.ExeGPForProces2 with the prepared parameters and stores the result text in
        /// ErrorMessage when it contains Err. Otherwise, under locObj, it writes the county change
        /// table and fills one row of the shared summary workbook from BGTJ.sqlite. It then sets
        /// ErrorMessage to 完成.
        /// </summary>
        private void ExecuteBG(object pThreadParm)
        {
            
            IRDBHelper SqlLiteHelper=null;
            try
            {
                if (pThreadParm == null)
                    return;
                CustomIDGParm CustomIDGParm = pThreadParm as CustomIDGParm;

                // ProcesHelper.Instance is shared, so every worker installs the same no-op
                // progress handler.
                ProcesHelper.Instance.ProgressHandle = (o) => { };

                string pluginResult = ProcesHelper.Instance.ExeGPForProces2(CustomIDGParm.PressParameter);

                // Only the substring Err is checked; any other result text counts as success.
                if (pluginResult.Contains("Err"))
                {
                    CustomIDGParm.ErrorMessage = pluginResult;
                }
                else
                {
                    // The lock covers the whole statistics phase, because every county writes to
                    // the same workbook and the same 县级统计表 folder.
                    lock (locObj)
                    {
                        #region 变更统计
                        StatisticalReportClass report = new StatisticalReportClass();
                        FileInfo fi = new FileInfo(CustomIDGParm.PressParameter.StrProjInfo);
                        report.ExcelToDataTable(fi.DirectoryName,CustomIDGParm.analysisExport.JCSJExcelPath, CustomIDGParm.analysisExport.XZQDM);

                        string filPath_HZ = CustomIDGParm.analysisExport.OutputExcelPath + "\\县级统计表";
                        if (!Directory.Exists(filPath_HZ))
                        {
                            Directory.CreateDirectory(filPath_HZ);
                        }

                        // Each county gets one change table in 县级统计表, named with its code in
                        // parentheses.
                        string changeTablePath = filPath_HZ + "\\" + "2022(" + CustomIDGParm.analysisExport.XZQDM + ")土地利用现状变更表.xlsx";
                        
                        report.ExportTDLYXZBGB(changeTablePath, CustomIDGParm.analysisExport, fi.DirectoryName);

                        #region 耕地流向汇总统计	2023年7月11日14:57:05
                        // The summary workbook lives in OutputExcelPath and is copied from the
                        // template only when it is missing. Later counties therefore add their
                        // rows to the same file.
                        FileInfo GDLXFi = new FileInfo(CustomIDGParm.analysisExport.OutputExcelPath + "\\2023耕地流向汇总统计表.xlsx");
                        //如果文件不存在，从模板复制
                        if (!GDLXFi.Exists)
                        {
                            File.Copy(SysAppPath.GetCurrentAppPath() + "Template\\" + "2023耕地流向汇总统计表.xlsx", CustomIDGParm.analysisExport.OutputExcelPath + "\\2023耕地流向汇总统计表.xlsx");
                        }
                        //根据统计市州代码，找到所在行，默认第一行
                        int row = 0;
                        using (FileStream stream = File.Open(GDLXFi.FullName, FileMode.Open, FileAccess.Read))
                        using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                        {
                            DataSet result = reader.AsDataSet();
                            DataTable dt = result.Tables[0];
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    if (CustomIDGParm.analysisExport.XZQDM.ToTrim() == dr["column0"].ToTrim())
                                    {
                                        row = dt.Rows.IndexOf(dr);
                                        break;
                                    }
                                }
                            }
                        }
                        //查询数据
                        string sqlitePath = fi.DirectoryName + "\\BGTJ.sqlite";

                        // Opens the BGTJ.sqlite that the preparation step copied into the work
                        // folder.
                        SqlLiteHelper = RDBFactory.CreateDbHelper("Data Source=" + sqlitePath, DatabaseType.SQLite);


                        // Returns one text value per row, in the form column-sum. The first half
                        // keeps code pairs whose before-code starts with 01 and whose after-code
                        // does not, maps the after-code to a column number and sums BGMJ per
                        // column. The second half does the reverse, keyed on the before-code. DLBM
                        // is cut to four characters and CZCSXM to three, and CZCSXM is used unless
                        // it holds the placeholder literal. For 14-2.5, substr(nyd,0,3) yields 14
                        // because SQLite treats start 0 as before the first character.
                        DataTable dt2 = SqlLiteHelper.ExecuteDatatable("table", @" select  substr(nyd,0,instr(nyd,'-'))|| '-' || sum(replace(nyd, rtrim(nyd, replace(nyd, '-', '')), '')) from (
                         select 
                        case 
                        when bgh = '0303' then '9' || '-' || BGMJ
                        when bgh = '0304' then '10' || '-' || BGMJ
                        when bgh = '0306' then '11' || '-' || BGMJ
                        when bgh = '0402' then '12' || '-' || BGMJ
                        when bgh = '0101' then '14' || '-' || BGMJ
                        when bgh = '0102' then '15' || '-' || BGMJ
                        when bgh = '0103' then '16' || '-' || BGMJ
                        when bgh = '0201' then '18' || '-' || BGMJ
                        when bgh = '0202' then '19' || '-' || BGMJ
                        when bgh = '0203' then '20' || '-' || BGMJ
                        when bgh = '0204' then '21' || '-' || BGMJ
                        when bgh = '0301' then '23' || '-' || BGMJ
                        when bgh = '0302' then '24' || '-' || BGMJ
                        when bgh = '0305' then '25' || '-' || BGMJ
                        when bgh = '0307' then '26' || '-' || BGMJ
                        when bgh = '0401' then '28' || '-' || BGMJ
                        when bgh = '0403' then '29' || '-' || BGMJ
                        when bgh = '1006' then '30' || '-' || BGMJ
                        when bgh = '1103' then '32' || '-' || BGMJ
                        when bgh = '1104' then '33' || '-' || BGMJ
                        when bgh = '1107' then '34' || '-' || BGMJ
                        when bgh = '1202' then '36' || '-' || BGMJ
                        when bgh = '1203' then '37' || '-' || BGMJ
                        when bgh = '201' then '40' || '-' || BGMJ
                        when bgh = '202' then '41' || '-' || BGMJ
                        when bgh = '203' then '42' || '-' || BGMJ
                        when bgh = '204' then '43' || '-' || BGMJ
                        when bgh = '205' then '44' || '-' || BGMJ
                        when bgh = '1001' then '46' || '-' || BGMJ
                        when bgh = '1002' then '47' || '-' || BGMJ
                        when bgh = '1003' then '48' || '-' || BGMJ
                        when bgh = '1007' then '49' || '-' || BGMJ
                        when bgh = '1008' then '50' || '-' || BGMJ
                        when bgh = '1009' then '51' || '-' || BGMJ
                        when bgh = '1109' then '52' || '-' || BGMJ
                        when bgh = '1105' then '55' || '-' || BGMJ
                        when bgh = '1106' then '56' || '-' || BGMJ
                        when bgh = '1108' then '57' || '-' || BGMJ
                        when bgh = '0404' then '58' || '-' || BGMJ
                        when bgh = '1101' then '60' || '-' || BGMJ
                        when bgh = '1102' then '61' || '-' || BGMJ
                        when bgh = '1110' then '62' || '-' || BGMJ
                        when bgh = '1204' then '64' || '-' || BGMJ
                        when bgh = '1205' then '65' || '-' || BGMJ
                        when bgh = '1206' then '66' || '-' || BGMJ
                        when bgh = '1207' then '67' || '-' || BGMJ
                        else '' END NYD
                         from(
                         select bgq, bgh, SUM(BGMJ)BGMJ from(
                         select  bgq, bgh, SUM(BGMJ)BGMJ  from
                         (
                         select
                         --case when bgq in ('1001', '1002', '1003', '1007', '1008', '1009', '1109')or  substr(bgq, 1, 2) = '20'  THEN 'JSYD' ELSE bgq END
                         bgq,
                         --case when bgh in ('1001', '1002', '1003', '1007', '1008', '1009', '1109')or  substr(bgh, 1, 2) = '20'  THEN 'JSYD' ELSE bgh END
                         bgh, BGMJ from
                         (
                         select case when BGQCZCSXM = '空' then BGQDLBM else BGQCZCSXM end bgq,case when BGHCZCSXM = '空' then BGHDLBM else BGHCZCSXM end bgh,BGMJ from(select substr(BGQDLBM, 1, 4) BGQDLBM,substr(BGQCZCSXM, 1, 3) BGQCZCSXM,   substr(BGHDLBM, 1, 4)  BGHDLBM,substr(BGHCZCSXM, 1, 3) BGHCZCSXM,BGMJ, XZQTZLX from JCTJB_GQ  )A )A

                         )A WHERE bgq<> bgh and(bgq = 'JSYD' OR bgh = 'JSYD') GROUP BY bgq,bgh
                            union ALL
                            select  bgq,bgh,SUM(BGMJ)BGMJ from
                            (
                            select case when BGQCZCSXM = '空' then BGQDLBM else BGQCZCSXM end bgq,case when BGHCZCSXM = '空' then BGHDLBM else BGHCZCSXM end bgh,BGMJ from(select substr(BGQDLBM, 1, 4) BGQDLBM,substr(BGQCZCSXM, 1, 3) BGQCZCSXM,   substr(BGHDLBM, 1, 4)  BGHDLBM,substr(BGHCZCSXM, 1, 3) BGHCZCSXM,BGMJ, XZQTZLX from JCTJB_GQ )A
                         )A WHERE bgq<> bgh GROUP BY bgq,bgh
                         )A GROUP BY bgq, bgh
                         )A WHERE substr(bgq, 1, 2) = '01' and substr(bgh, 1, 2)<> '01'
                        )a WHERE length(nyd) > 0 GROUP by substr(nyd, 1, 2)
                         union all
                        select substr(nyd,0,instr(nyd,'-'))|| '-' || sum(replace(nyd, rtrim(nyd, replace(nyd, '-', '')), '')) from(
                         select
                        case 
                        when bgq = '0303' then '71' || '-' || BGMJ
                        when bgq = '0304' then '72' || '-' || BGMJ
                        when bgq = '0306' then '73' || '-' || BGMJ
                        when bgq = '0402' then '74' || '-' || BGMJ
                        when bgq = '0101' then '76' || '-' || BGMJ
                        when bgq = '0102' then '77' || '-' || BGMJ
                        when bgq = '0103' then '78' || '-' || BGMJ
                        when bgq = '0201' then '80' || '-' || BGMJ
                        when bgq = '0202' then '81' || '-' || BGMJ
                        when bgq = '0203' then '82' || '-' || BGMJ
                        when bgq = '0204' then '83' || '-' || BGMJ
                        when bgq = '0301' then '85' || '-' || BGMJ
                        when bgq = '0302' then '86' || '-' || BGMJ
                        when bgq = '0305' then '87' || '-' || BGMJ
                        when bgq = '0307' then '88' || '-' || BGMJ
                        when bgq = '0401' then '90' || '-' || BGMJ
                        when bgq = '0403' then '91' || '-' || BGMJ
                        when bgq = '1006' then '92' || '-' || BGMJ
                        when bgq = '1103' then '94' || '-' || BGMJ
                        when bgq = '1104' then '95' || '-' || BGMJ
                        when bgq = '1107' then '96' || '-' || BGMJ
                        when bgq = '1202' then '98' || '-' || BGMJ
                        when bgq = '1203' then '99' || '-' || BGMJ
                        when bgq = '201' then '102' || '-' || BGMJ
                        when bgq = '202' then '103' || '-' || BGMJ
                        when bgq = '203' then '104' || '-' || BGMJ
                        when bgq = '204' then '105' || '-' || BGMJ
                        when bgq = '205' then '106' || '-' || BGMJ
                        when bgq = '1001' then '108' || '-' || BGMJ
                        when bgq = '1002' then '109' || '-' || BGMJ
                        when bgq = '1003' then '110' || '-' || BGMJ
                        when bgq = '1007' then '111' || '-' || BGMJ
                        when bgq = '1008' then '112' || '-' || BGMJ
                        when bgq = '1009' then '113' || '-' || BGMJ
                        when bgq = '1109' then '114' || '-' || BGMJ
                        when bgq = '1105' then '117' || '-' || BGMJ
                        when bgq = '1106' then '118' || '-' || BGMJ
                        when bgq = '1108' then '119' || '-' || BGMJ
                        when bgq = '0404' then '120' || '-' || BGMJ
                        when bgq = '1101' then '122' || '-' || BGMJ
                        when bgq = '1102' then '123' || '-' || BGMJ
                        when bgq = '1110' then '124' || '-' || BGMJ
                        when bgq = '1204' then '126' || '-' || BGMJ
                        when bgq = '1205' then '127' || '-' || BGMJ
                        when bgq = '1206' then '128' || '-' || BGMJ
                        when bgq = '1207' then '129' || '-' || BGMJ
                        else '' END NYD
                         from(
                         select bgq, bgh, SUM(BGMJ)BGMJ from(
                         select  bgq, bgh, SUM(BGMJ)BGMJ  from
                         (
                         select
                         --case when bgq in ('1001', '1002', '1003', '1007', '1008', '1009', '1109')or  substr(bgq, 1, 2) = '20'  THEN 'JSYD' ELSE bgq END
                         bgq,
                         --case when bgh in ('1001', '1002', '1003', '1007', '1008', '1009', '1109')or  substr(bgh, 1, 2) = '20'  THEN 'JSYD' ELSE bgh END
                         bgh, BGMJ from
                         (
                         select case when BGQCZCSXM = '空' then BGQDLBM else BGQCZCSXM end bgq,case when BGHCZCSXM = '空' then BGHDLBM else BGHCZCSXM end bgh,BGMJ from(select substr(BGQDLBM, 1, 4) BGQDLBM,substr(BGQCZCSXM, 1, 3) BGQCZCSXM,   substr(BGHDLBM, 1, 4)  BGHDLBM,substr(BGHCZCSXM, 1, 3) BGHCZCSXM,BGMJ, XZQTZLX from JCTJB_GQ  )A )A

                         )A WHERE bgq<> bgh and(bgq = 'JSYD' OR bgh = 'JSYD') GROUP BY bgq,bgh
                            union ALL
                            select  bgq,bgh,SUM(BGMJ)BGMJ from
                            (
                            select case when BGQCZCSXM = '空' then BGQDLBM else BGQCZCSXM end bgq,case when BGHCZCSXM = '空' then BGHDLBM else BGHCZCSXM end bgh,BGMJ from(select substr(BGQDLBM, 1, 4) BGQDLBM,substr(BGQCZCSXM, 1, 3) BGQCZCSXM,   substr(BGHDLBM, 1, 4)  BGHDLBM,substr(BGHCZCSXM, 1, 3) BGHCZCSXM,BGMJ, XZQTZLX from JCTJB_GQ )A
                         )A WHERE bgq<> bgh GROUP BY bgq,bgh
                         )A GROUP BY bgq, bgh
                         )A WHERE substr(bgq, 1, 2) <> '01' and substr(bgh, 1, 2)= '01'
                        )a WHERE length(nyd) > 0 GROUP by substr(nyd, 1, 3) ", true);

                        Workbook wb = new Workbook(GDLXFi.FullName);
                        Worksheet sheet = wb.Worksheets[0];
                        // Each value is split at '-'. For example, 14-2.5 writes 2.5 into
                        // zero-based column 14 of the county's row on the first sheet.
                        foreach (DataRow DR in dt2.Rows)
                        {
                            //列
                            int columnIndex = DR[0].ToTrim().Split('-')[0].ToInt();
                            //数据
                            double data = DR[0].ToTrim().Split('-')[1].ToDouble();
                            Aspose.Cells.Cells cells = sheet.Cells;
                            cells[row, columnIndex].Value = data;
                        }
                        // The workbook is saved inside the lock, so the next county reopens it
                        // with this row already written.
                        wb.Save(GDLXFi.FullName);


                        #endregion
                        #endregion

                        CustomIDGParm.ErrorMessage = "完成";
                    }


                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex.Message);
                LogAPI.Debug(ex.StackTrace);
                throw ex;
            }
            finally
            {
                // The SQLite connection is closed whether or not the statistics succeeded.
                if(SqlLiteHelper!=null)
                    SqlLiteHelper.DisConnect();
            }
        }

        /// <summary>
        /// 修改Excel数据
        /// </summary>
        /// <param name="Cells_X"></param>
        /// <param name="Cells_Y"></param>
        /// <param name="path"></param>
        /// <param name="Cells_Value"></param>
        public static void SetFileToDisk(int Cells_X, int Cells_Y, string path, double Cells_Value)
        {
            // Opens the workbook at path and writes Cells_Value into its first sheet at row
            // Cells_X and column Cells_Y, both zero-based. It then saves in place. Errors appear
            // in a message box and are not thrown.
            try
            {
                Workbook excel = new Workbook(path);
                Worksheet sheet = excel.Worksheets[0];

                Aspose.Cells.Cells cells = sheet.Cells;
                //取得单元格
                cells[Cells_X, Cells_Y].Value = Cells_Value;
                excel.Save(path);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns oDT itself, not a copy, when it has fewer rows than TopItem. Otherwise it
        /// returns a new table with the same schema and the first TopItem rows. With 5 rows and
        /// TopItem 5, the else branch copies all five rows into a new table.
        /// </summary>
        public static DataTable DtSelectTop(int TopItem, DataTable oDT)
        {
            if (oDT.Rows.Count < TopItem)
            {
                return oDT;
            }
            else
            {
                DataTable NewDataTable = oDT.Clone();
                DataRow[] FoundRows = oDT.Select("1=1");
                for (int i = 0; i < TopItem; i++)
                {
                    NewDataTable.ImportRow(FoundRows[i]);
                }
                return NewDataTable;
            }
        }

        private void txt_execute_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void chkSelectedAll_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (this.ListData != null && this.ListData.Count > 0)
                {
                    // Applies the header check box's state to every entry, and an indeterminate
                    // state counts as unchecked.
                    bool check = (sender as DevExpress.Xpf.Editors.CheckEdit).IsChecked == true;

                    this.ListData.ForEach(o => o.IsChecked = check);
                }
            }
            catch (Exception ex)
            {
                MessageHelper.ShowError("全选发生异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 获取一个属性字段值唯一的清单列表
        /// </summary>
        /// <param name="featureClass">图层</param>
        /// <param name="fieldName">字段名称</param>
        /// <returns></returns>
        private List<string> GetLayerUniqueFieldValueByDataStatistics(IFeatureClass featureClass, string fieldName)
        {
            // Collects the distinct values of fieldName over the whole class. It uses
            // IDataStatistics on a cursor, converts each value to text and sorts the results. The
            // cursor is released after enumeration. Any exception is logged and rethrown.
            try
            {
                List<string> uniqueValues = new List<string>();
                IQueryFilter queryFilter = new QueryFilterClass();
                // SubFields limits the fetch to the one field being counted.
                queryFilter.SubFields = fieldName;
                IFeatureCursor featureCursor = featureClass.Search(queryFilter, true);
                IDataStatistics dataStatistics = new DataStatisticsClass(); //设置用于获取唯一值的属性字段
                dataStatistics.Field = fieldName;
                dataStatistics.Cursor = (ICursor)featureCursor;//设置游标：游标中所有记录集都是用于获取唯一值
                System.Collections.IEnumerator enumeratorAssociateID = dataStatistics.UniqueValues;
                enumeratorAssociateID.Reset();

                while (enumeratorAssociateID.MoveNext())
                {
                    uniqueValues.Add(enumeratorAssociateID.Current.ToString());
                }
                Marshal.ReleaseComObject(featureCursor);

                // The default comparer is used, so codes of equal length come out in numeric
                // order.
                uniqueValues.Sort();
                return uniqueValues;
            }
            catch (Exception ex)
            {
                LogAPI.Debug("GetLayerUniqueFieldValueByDataStatistics异常：" + ex.Message);
                LogAPI.Debug("GetLayerUniqueFieldValueByDataStatistics异常：" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// 复制目录。
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="targetDirPath"></param>
        /// <returns></returns>
        public bool DirectoryCopy(string sourceDir, string targetDirPath)
        {
            // Copies sourceDir as a subfolder of targetDirPath, so <src>\X.gdb copied to <dst>
            // ends up as <dst>\X.gdb. Files are always overwritten. Returns false without throwing
            // when the source folder is missing or any copy fails, and logs the failure.
            try
            {
                if (!Directory.Exists(sourceDir))
                    return false;

                string targetDir = targetDirPath + "\\" + Path.GetFileName(sourceDir);
                if (!Directory.Exists(targetDir))
                    Directory.CreateDirectory(targetDir);

                string[] directories = Directory.GetDirectories(sourceDir);
                string[] files = Directory.GetFiles(sourceDir);

                if (files.Length != 0)
                {
                    string fileName;
                    foreach (string fileFullPath in files)
                    {
                        fileName = Path.GetFileName(fileFullPath);
                        File.Copy(sourceDir + "\\" + fileName, targetDir + "\\" + fileName, true);
                    }
                }

                if (directories.Length != 0)
                {
                    string directoryName;
                    foreach (string directoryPath in directories)
                    {
                        directoryName = Path.GetFileName(directoryPath);
                        Directory.CreateDirectory(targetDir + "\\" + directoryName);
                        DirectoryCopy(directoryPath, targetDir + "\\" + directoryName);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogAPI.Debug("新建工程页面中,文件夹复制时失败，异常原因: " + ex.ToString() + " ; ");
                return false;
            }
        }

        /// <summary>
        /// 删除文件夹里的所有文件、文件夹
        /// </summary>
        /// <param name="srcPath">文件路径</param>
        public virtual void ClearDirectory(string srcPath)
        {
            // Deletes every file and subfolder inside srcPath but keeps srcPath itself. A missing
            // folder or a locked file throws. The callers in this class catch that and ignore it,
            // and anything deleted before the failure stays deleted.
            try
            {

                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();

                foreach (FileSystemInfo fsystem in fileinfo)
                {
                    if (fsystem is DirectoryInfo)
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(fsystem.FullName);
                        directoryInfo.Delete(true);

                    }
                    else
                    {
                        File.Delete(fsystem.FullName);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        #region 变更相关数据文件赋值

        private void btn_nO_Click(object sender, RoutedEventArgs e)
        {
            // Ends the process at once, so no finally blocks, queued work items or saves run after
            // this call.
            Process.GetCurrentProcess().Kill();
        }

        private void czc20x_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets IsChecked on every stage item from the sender check box. A null state
                // counts as false, and any exception is ignored.
                list.ForEach(f => f.IsChecked = ((CheckBox)sender).IsChecked.GetValueOrDefault());
            }
            catch (Exception) { }
        }
        #endregion
    }


}
