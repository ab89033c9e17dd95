/*
 * Holds two button handlers that prepare or split the change-area shapefile found under the folder
 * in bgfwpath. btn_overlap_Click copies the sjdrly 1 and 2 rows into a fresh BGDB.gdb under 去重数据
 * and runs the ErasekIENBgfw step on them. It then dissolves that output into AfterTreatment and
 * stores the path in Overlap_AfterTreatment. FindFile_Single later reads that path in place of the
 * shapefile. btn_FG_Click writes one shapefile per listed county code through ExportFeaturesToShp.
 * Both handlers open only the first .shp returned by a recursive search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using WpfApp1.Model;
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
using KGIS.Framework.ThreadManager;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.Helper;
using LoadingHelper = KUI.Windows.LoadingHelper;

namespace WpfApp1
{
    public partial class UserControl1
    {
        #region 变更数据与批准数据叠加分析程序

        /// <summary>
        /// The text box may hold either a folder or the literal message compared below. An empty
        /// text and that message both stop the handler before any work is done.
        /// </summary>
        private void btn_overlap_Click(object sender, RoutedEventArgs e)
        {
            IQueryFilter pFilter = null;
            GPParamClass gpParam = null;
            List<string> filePaths = new List<string>();

            FileInfo fi = null;
            IFeatureClass bgfwFeatureClass = null;//变更范围图斑要素类
            IFeatureLayer pLayer = null;//擦除结果图层
            IFeatureLayer afterTreatmentLayer = null;

            string afterTreatmentFolder = string.Empty;

            try
            {
                string bgfwFolder = bgfwpath.Text;

                if (string.IsNullOrEmpty(bgfwFolder) || bgfwFolder== "矢量数据中包含多个区县的变更范围，请先勾选下方复选框")
                {
                    MessageHelper.ShowTips("请先选择变更范围图斑.");
                    return;
                }

                // If an earlier BGDB.gdb exists and the user declines to rebuild it, the old
                // AfterTreatment path is reused and nothing else runs. The check looks only for
                // the folder, not for the class inside it.
                if (Directory.Exists(bgfwFolder + "\\去重数据\\BGDB.gdb"))
                {
                    if (MessageHelper.ShowYesNoAndTips("已存在去重数据,是否重新生成去重数据.") != System.Windows.Forms.DialogResult.Yes)
                    {
                        Overlap_AfterTreatment= bgfwFolder + "\\去重数据\\BGDB.gdb\\AfterTreatment";
                        return;
                    }
                }

                if (!string.IsNullOrEmpty(bgfwFolder))
                {
                    //获取文件夹及子文件夹下的所有shp文件的全名
                    string[] allfiles = Directory.GetFiles(bgfwFolder, "*.shp", SearchOption.AllDirectories);
                    filePaths.AddRange(allfiles);
                    // Returns quietly when no shapefile is found, before the loading indicator is
                    // shown.
                    if (allfiles.Length == 0) return;

                    LoadingHelper.ShowLoading(this, "正在处理重叠数据", 0f, 0f);

                    //工作空间
                    fi = new FileInfo(filePaths[0]);
                    // Only the first path is opened, and GetFiles does not specify an order. The
                    // folder is therefore expected to hold a single shapefile.
                    IWorkspaceFactory pFWorkSpaceFactory = new ShapefileWorkspaceFactoryClass();
                    IWorkspace ipWorkspace = pFWorkSpaceFactory.OpenFromFile(fi.DirectoryName, 0);
                    IFeatureWorkspace pFWks = ipWorkspace as IFeatureWorkspace;
                    bgfwFeatureClass = pFWks.OpenFeatureClass(fi.Name.Replace(".shp", ""));

                    if (bgfwFeatureClass == null)
                    {
                        MessageHelper.ShowTips("变更范围图斑读取失败,请检查数据是否正确.");
                        return;
                    }

                    afterTreatmentFolder = bgfwFolder + "\\去重数据";
                    if (!Directory.Exists(afterTreatmentFolder))
                    {
                        Directory.CreateDirectory(afterTreatmentFolder);
                    }
                    else
                    {
                        // Clearing errors, such as files that are held open, are ignored. The
                        // template copy below then overwrites files of the same name.
                        try
                        {
                            ClearDirectory(afterTreatmentFolder);
                        }
                        catch (Exception ex) { }
                    }
                    // DirectoryCopy nests the template as a BGDB.gdb subfolder of 去重数据, so the
                    // path is extended on the next line.
                    DirectoryCopy(SysAppPath.GetCurrentAppPath() + "Template\\" + "BGDB.gdb", afterTreatmentFolder);

                    afterTreatmentFolder = afterTreatmentFolder + "\\" + "BGDB.gdb";

                    // Before any class is created, the new geodatabase takes the shapefile
                    // workspace's spatial reference with an XY tolerance of 0.0001.
                    IWorkspaceAPI BGworkSpace = new WorkspaceAPI(afterTreatmentFolder, WorkspaceTypeEnum.ESRIFILEGDB);

                    //投影和容差设置
                    GeoDBAPI.SetGeoDatasetSpatialReference(BGworkSpace.CurrentWorkspace, GeoDBAPI.GetGeoDatasetSpatialReference(ipWorkspace), 0.0001);

                    // Both classes take the source shapefile's full field list, so FcToFc can copy
                    // every attribute by name.
                    IFeatureClassAPI sjdrly1 = BGworkSpace.CreateFeatureClass("sjdrly1", (bgfwFeatureClass as IGeoDataset).SpatialReference, bgfwFeatureClass.Fields);

                    IFeatureClassAPI sjdrly2 = BGworkSpace.CreateFeatureClass("sjdrly2", (bgfwFeatureClass as IGeoDataset).SpatialReference, bgfwFeatureClass.Fields);

                    IFeatureClassAPI bgfwFc = new FeatureClassAPI(bgfwFeatureClass);//变更范围要素类API

                    //sjdrly1
                    pFilter = new QueryFilterClass();
                    pFilter.WhereClause = "sdxz = '3' and sjdrly='1' ";

                    bgfwFc.FcToFc(sjdrly1.FeatureClass, pFilter, true);

                    //sjdrly2
                    pFilter.WhereClause = "sdxz = '3' and sjdrly='2' ";
                    bgfwFc.FcToFc(sjdrly2.FeatureClass, pFilter, true);

                    pLayer = null;
                    gpParam = new GPParamClass()
                    {
                        FirstFeatureLayer = new FeatureLayerClass { FeatureClass = sjdrly1.FeatureClass, Name = "sjdrly1" },
                        SecondFeatureLayer = new FeatureLayerClass { FeatureClass = sjdrly2.FeatureClass, Name = "sjdrly2" },
                        OutFeatureClassPath = afterTreatmentFolder + "\\shapeErase",
                        IsGetOutPutFeature = true,
                        GPType = EnumGPType.ErasekIENBgfw
                    };
                    // pLayer receives the output of the first step and becomes the input of the
                    // dissolve. The ref parameters are how the helper hands back its result
                    // layers.
                    GPHelper.Instance.ExeGPForProces(gpParam, ref pLayer);

                    gpParam = new GPParamClass()
                    {
                        FirstFeatureLayer = pLayer,
                        OutFeatureClassPath = afterTreatmentFolder + "\\AfterTreatment",
                        IsGetOutPutFeature = true,
                        GPType = EnumGPType.DissolveGeo
                    };
                    GPHelper.Instance.ExeGPForProces(gpParam, ref afterTreatmentLayer);


                }
                // This is set only after both geoprocessing steps. If either step throws, the
                // catch leaves the previous value unchanged.
                Overlap_AfterTreatment = afterTreatmentFolder + "\\AfterTreatment";
                LoadingHelper.CloseLoading(this);
                MessageHelper.ShowTips("重叠数据处理完成.");


            }
            catch (Exception ex)
            {
                LoadingHelper.CloseLoading(this);
                LogAPI.Debug(ex.Message + ex.StackTrace);
                MessageHelper.ShowError("重叠图斑处理失败：" + ex.Message);
            }
        }

        /// <summary>
        /// The overlap, DLTBGXGC and DLTBGX check states are read directly by btn_oK_Click and
        /// InitData when needed. This handler and the next two therefore do nothing.
        /// </summary>
        private void Overlap_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void DLTBGXGC_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        private void DLTBGX_Checked(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region 分县导出

        /// <summary>
        /// For each ListData entry, exports the features of the first shapefile whose xzqdm equals
        /// that entry's code to 分县导出\&lt;code&gt;\&lt;code&gt;.shp. Entries with a null code are
        /// skipped. An existing county folder is emptied first, with errors ignored.
        /// </summary>
        private void btn_FG_Click(object sender, RoutedEventArgs e)
        {
            IWorkspace iWorkSpace_bgfw = null;
            IFeatureClass dlbl_FeatureClass = null;

            try
            {
                // ListData is filled by FindFile_Single or FindmultipleFile when a folder is
                // chosen, and it supplies the codes to split by.
                if (ListData == null || ListData.Count == 0)
                {
                    MessageHelper.ShowTips("请先选择需要分析的数据.");
                    return;
                }

                LoadingHelper.ShowLoading(this, "正在进行拆分...", 0f, 0f);


                List<string> filePaths = new List<string>();
                //获取shp文件
                string[] allfiles = Directory.GetFiles(bgfwpath.Text, "*.shp", SearchOption.AllDirectories);
                filePaths.AddRange(allfiles);
                if (allfiles.Length == 0)
                {
                    LoadingHelper.CloseLoading(this);
                    MessageHelper.ShowTips("未找到shp文件.");
                    return;
                }

                //工作空间
                FileInfo fi = new FileInfo(filePaths[0]);
                IWorkspaceFactory pFWorkSpaceFactory = new ShapefileWorkspaceFactoryClass();
                IWorkspace ipWorkspace = pFWorkSpaceFactory.OpenFromFile(fi.DirectoryName, 0);
                iWorkSpace_bgfw = ipWorkspace;
                dlbl_FeatureClass = (iWorkSpace_bgfw as IFeatureWorkspace).OpenFeatureClass(fi.Name.Replace(".shp", ""));
                if (dlbl_FeatureClass == null) return;

                foreach (AnalysisExport ae in ListData)
                {
                    if (ae.XZQDM == null) continue;

                    string folder = bgfwpath.Text + "\\分县导出\\" + ae.XZQDM;
                    if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);

                    try
                    {
                        ClearDirectory(folder);
                    }
                    catch
                    {
                        
                    }

                    // EscapeQuote doubles any apostrophe, so the where clause stays valid.
                    // ExportFeaturesToShp reports its own errors and does not throw, so one failed
                    // county does not stop the loop.
                    ExportFeaturesToShp(dlbl_FeatureClass,new ESRI.ArcGIS.Geodatabase.QueryFilterClass { WhereClause= "xzqdm='" + EscapeQuote(ae.XZQDM) + "'" },folder,ae.XZQDM);
                }
                LoadingHelper.CloseLoading(this);
                MessageHelper.ShowTips("分县导出完成。");
            }
            catch (Exception ex)
            {
                LoadingHelper.CloseLoading(this);
                LogAPI.Debug("分县导出失败" + ex.Message + ex.StackTrace);
                MessageHelper.ShowError("地类图斑数据提取失败：" + ex.Message);
            }
            finally
            {
                this.btn_oK.IsEnabled = true;
                this.btn_nO.IsEnabled = true;
            }
        }



        #endregion
    }
}
