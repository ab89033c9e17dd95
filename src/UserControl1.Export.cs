/*
 * Copies change features from a source feature class into a target class and rewrites their
 * land-class attributes on the way. BGFWFcToFc and BGFWFcToFc_0813 both look up a DLBM code for
 * each feature's tblx value in the list that LoadTBLXConverts reads from the TBLX config file.
 * BGFcToFc instead copies a fixed set of fields and fills CZCSXM from a chain of fallbacks. Each
 * method reads with a recycling search cursor and writes through one reused feature buffer and a
 * buffered insert cursor. It flushes once at the end and releases both cursors in finally. On the
 * czc20x path, InitData in UserControl1.cs calls BGFWFcToFc_0813 first and BGFcToFc second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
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
using KGIS.Framework.ThreadManager;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.ExtensionMethod;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Windows;
using WpfApp1.Helper;

namespace WpfApp1
{
    public partial class UserControl1
    {

        /// <summary>
        /// Returns one entry per Item element whose Iseffective attribute is exactly the lowercase
        /// string true, and the test is case-sensitive. Any failure is logged, and the entries
        /// gathered before it are still returned. Such a failure can be a missing file, or an Item
        /// that lacks one of the four attributes so that Single throws. Callers can therefore get a
        /// partial or empty list, and an empty list means no mapping.
        /// </summary>
        private static List<TBLXConvert> LoadTBLXConverts()
        {
            List<TBLXConvert> FieldInfoList = new List<TBLXConvert>();
            try
            {

                // The path is the application folder followed by Configs\TBLX_Config.xml. The file
                // is read again on every call, so each copy method sees it as it is when that
                // method starts.
                string iniPath = SysAppPath.GetCurrentAppPath() + "Configs\\" + "TBLX_Config.xml";

                XDocument document = XDocument.Load(iniPath);

                //获取属性表配置信息
                foreach (XElement el in document.Descendants("Item"))
                {
                    string fieldName = el.Attributes("FieldName").Single().Value;
                    string fieldValue = el.Attributes("FieldValue").Single().Value;
                    string DLBM = el.Attributes("DLBM").Single().Value;
                    string effective = el.Attributes("Iseffective").Single().Value;

                    if (effective != "true")
                        continue;

                    FieldInfoList.Add(new TBLXConvert { FieldName = fieldName, FieldValue = fieldValue, DLBM = DLBM });
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("获取转换关系异常：" + ex.Message);
                LogAPI.Debug("获取转换关系异常：" + ex.StackTrace);
            }

            return FieldInfoList;
        }


        #region 
        /// <summary>
        /// Copies the features that match pFilter and fills the target's dlbm, zzsxdm, gdlx, tbbsm
        /// and czcsxm. For each row it picks one of two sets of source fields, chosen by
        /// FID_sjdrly1. It returns false only when either class is null, and other failures
        /// propagate after the cursors are released.
        /// </summary>
        public bool BGFWFcToFc(IFeatureClass sourceFeatureClass, IFeatureClass targetFeatureClass, IQueryFilter pFilter)
        {
            IFeatureCursor sourceFeatureCursor = null;
            IFeatureCursor tempFeatureCursor = null;

            try
            {
                if (sourceFeatureClass == null || targetFeatureClass == null)
                {
                    return false;
                }

                // Load-only mode is switched on for the bulk insert. It is switched back off only
                // after a successful flush, so an exception leaves it on.
                IFeatureClassLoad featureClassLoad = targetFeatureClass as IFeatureClassLoad;
                if (featureClassLoad != null)
                {
                    featureClassLoad.LoadOnlyMode = true;
                }

                // A recycling cursor reuses one feature object on each NextFeature call, so
                // nothing read from it is kept past the next call.
                sourceFeatureCursor = sourceFeatureClass.Search(pFilter, true);//复杂的情况只执行一次

                IFeature sourceFeature = null;
                tempFeatureCursor = targetFeatureClass.Insert(true);//批量插入向图层或者表中插入数据以往目标图层中加入数据。
                IFeatureBuffer featureBuff = targetFeatureClass.CreateFeatureBuffer();


                #region
                // FindField returns -1 for a missing field. The checks below treat only an index
                // above 0 as present, so index 0 counts as missing too. The _1 names are the
                // second source set, used for rows whose FID_sjdrly1 is -1.
                int hcbgdl = sourceFeatureClass.FindField("hcbgdl");
                int dlbm = sourceFeatureClass.FindField("dlbm");
                int hcbgdl_1 = sourceFeatureClass.FindField("hcbgdl_1");

                int zzsx = sourceFeatureClass.FindField("zzsx");
                int zzsx_1 = sourceFeatureClass.FindField("zzsx_1");

                int gdlx = sourceFeatureClass.FindField("gdlx");
                int gdlx_1 = sourceFeatureClass.FindField("gdlx_1");

                int hfsx = sourceFeatureClass.FindField("hfsx");
                int hfsx_1 = sourceFeatureClass.FindField("hfsx_1");

                int tblx = sourceFeatureClass.FindField("tblx");
                int tblx_1 = sourceFeatureClass.FindField("tblx_1");

                int tbbsm = sourceFeatureClass.FindField("tbbsm");
                int tbbsm_1 = sourceFeatureClass.FindField("tbbsm_1");

                int czcsxm = sourceFeatureClass.FindField("czcsxm");
                int czcsxm_1 = sourceFeatureClass.FindField("czcsxm_1");

                int fID_sjdrly1 = sourceFeatureClass.FindField("FID_sjdrly1");

                int TDLYbg_hcbgdl = targetFeatureClass.FindField("dlbm");

                int TDLYbg_zzsx_1 = targetFeatureClass.FindField("zzsxdm");

                int TDLYbg_gdlx_1 = targetFeatureClass.FindField("gdlx");

                int tbbsm_2 = targetFeatureClass.FindField("tbbsm");

                int czcsxm_2 = targetFeatureClass.FindField("czcsxm");

                // The list is loaded once per call and searched in order with FirstOrDefault. When
                // two config items share a FieldValue, the first one in the file wins.
                List<TBLXConvert> tblxConvertColl = LoadTBLXConverts();
                #endregion

                while ((sourceFeature = sourceFeatureCursor.NextFeature()) != null)
                {
                    // IsShp stays true unless the tblx mapping has already written dlbm. It then
                    // decides whether the raw hcbgdl value is copied over dlbm.
                    bool IsShp = true;

                    string fid_sjdrly1 = string.Empty;
                    if (fID_sjdrly1 > 0)
                    {
                        fid_sjdrly1 = sourceFeature.get_Value(fID_sjdrly1).ToTrim();
                    }
                    // Union output gives FID_sjdrly1 the value -1 for pieces that the sjdrly1
                    // input does not cover, and such rows take their values from the _1 fields.
                    // Without an FID_sjdrly1 field the value stays empty, and every row takes the
                    // else branch.
                    if (fid_sjdrly1 == "-1")//变更原来土地调查外部分
                    {
                        // Worked case: tblx_1 is A, the config has FieldValue A with DLBM B, and
                        // hcbgdl_1 is blank. dlbm then becomes B and IsShp turns false. If
                        // hcbgdl_1 had a value, IsShp would stay true and that value would be
                        // copied instead.
                        if (tblx_1 > 0 && tblxConvertColl.Count > 0)
                        {
                            string tblx_val = sourceFeature.get_Value(tblx_1).ToTrim();

                            TBLXConvert tblxConvert = tblxConvertColl.FirstOrDefault(x => x.FieldValue == tblx_val);

                            if (tblxConvert != null)
                            {
                                if (String.IsNullOrEmpty((sourceFeature.get_Value(hcbgdl_1).ToTrim())))
                                {
                                    featureBuff.set_Value(TDLYbg_hcbgdl, tblxConvert.DLBM);
                                    IsShp = false;
                                }
                            }
                        }

                        featureBuff.Shape = sourceFeature.ShapeCopy;//创建要素

                        if (IsShp)
                            featureBuff.set_Value(TDLYbg_hcbgdl, sourceFeature.get_Value(hcbgdl_1));//赋值

                        featureBuff.set_Value(TDLYbg_gdlx_1, sourceFeature.get_Value(gdlx_1));

                        // zzsxdm takes the trimmed zzsx_1 text, and falls back to the raw hfsx_1
                        // value when that text is empty.
                        string val = sourceFeature.get_Value(zzsx_1).ToTrim();

                        if (!string.IsNullOrEmpty(val))
                            featureBuff.set_Value(TDLYbg_zzsx_1, val);
                        else
                            featureBuff.set_Value(TDLYbg_zzsx_1, sourceFeature.get_Value(hfsx_1));
                        // When czcsxm_1 is missing, czcsxm is not written for this row. Because
                        // the buffer is reused across rows, the field keeps the value left by the
                        // previous row.
                        if (czcsxm_1 > 0)
                        {
                            featureBuff.set_Value(czcsxm_2, sourceFeature.get_Value(czcsxm_1));
                        }
                        featureBuff.set_Value(tbbsm_2, sourceFeature.get_Value(tbbsm_1));

                    }
                    else
                    {
                        // This is the same lookup as above, but keyed on tblx. The blank test runs
                        // only when hcbgdl exists, so without hcbgdl the mapping is never applied
                        // and IsShp stays true.
                        if (tblx > 0 && tblxConvertColl.Count > 0)
                        {
                            string tblx_val = sourceFeature.get_Value(tblx).ToTrim();

                            TBLXConvert tblxConvert = tblxConvertColl.FirstOrDefault(x => x.FieldValue == tblx_val);

                            if (tblxConvert != null)
                            {

                                if (hcbgdl > 0)
                                {
                                    if (String.IsNullOrEmpty((sourceFeature.get_Value(hcbgdl).ToTrim())))
                                    {
                                        featureBuff.set_Value(TDLYbg_hcbgdl, tblxConvert.DLBM);
                                        IsShp = false;
                                    }
                                }
                            }
                        }

                        featureBuff.Shape = sourceFeature.ShapeCopy;

                        if (IsShp)
                        {
                            if (hcbgdl > 0)
                                featureBuff.set_Value(TDLYbg_hcbgdl, sourceFeature.get_Value(hcbgdl));
                        }

                        // When the source has dlbm, its value is written after the hcbgdl step. It
                        // therefore replaces whatever the mapping or hcbgdl put into the target
                        // dlbm for this row.
                        if (dlbm > 0)
                            featureBuff.set_Value(TDLYbg_hcbgdl, sourceFeature.get_Value(dlbm));
                        if (gdlx > 0)
                            featureBuff.set_Value(TDLYbg_gdlx_1, sourceFeature.get_Value(gdlx));


                        string val = string.Empty;

                        if (zzsx > 0)
                            val = sourceFeature.get_Value(zzsx).ToTrim();


                        // zzsxdm has a three-way fallback: the trimmed zzsx if it is non-empty,
                        // else the raw hfsx if that field exists, else DBNull. This branch
                        // therefore clears the field rather than leaving the previous row's value.
                        if (!string.IsNullOrEmpty(val))
                            featureBuff.set_Value(TDLYbg_zzsx_1, val);
                        else if (hfsx > 0)
                            featureBuff.set_Value(TDLYbg_zzsx_1, sourceFeature.get_Value(hfsx));
                        else
                            featureBuff.set_Value(TDLYbg_zzsx_1, DBNull.Value);

                        if (czcsxm > 0)
                        {
                            featureBuff.set_Value(czcsxm_2, sourceFeature.get_Value(czcsxm));
                        }

                        if (tbbsm > 0)
                        {
                            featureBuff.set_Value(tbbsm_2, sourceFeature.get_Value(tbbsm));
                        }
                    }
                    tempFeatureCursor.InsertFeature(featureBuff);
                }
                tempFeatureCursor.Flush();

                if (featureClassLoad != null)
                    featureClassLoad.LoadOnlyMode = false;
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (tempFeatureCursor != null)
                    Marshal.ReleaseComObject(tempFeatureCursor);
                if (sourceFeatureCursor != null)
                    Marshal.ReleaseComObject(sourceFeatureCursor);
            }
        }
        #endregion

        /// <summary>
        /// This is the slimmer copy used by InitData. For each feature that matches pFilter, it
        /// writes only the shape and the target dlbm, which it looks up from the source tblx
        /// through the config mapping. It returns false only for a null class, and other errors
        /// propagate.
        /// </summary>
        public bool BGFWFcToFc_0813(IFeatureClass sourceFeatureClass, IFeatureClass targetFeatureClass, IQueryFilter pFilter)
        {
            IFeatureCursor sourceFeatureCursor = null;
            IFeatureCursor tempFeatureCursor = null;

            try
            {
                if (sourceFeatureClass == null || targetFeatureClass == null)
                {
                    return false;
                }

                IFeatureClassLoad featureClassLoad = targetFeatureClass as IFeatureClassLoad;
                if (featureClassLoad != null)
                {
                    featureClassLoad.LoadOnlyMode = true;
                }

                sourceFeatureCursor = sourceFeatureClass.Search(pFilter, true);//复杂的情况只执行一次

                IFeature sourceFeature = null;
                tempFeatureCursor = targetFeatureClass.Insert(true);//批量插入向图层或者表中插入数据以往目标图层中加入数据。
                IFeatureBuffer featureBuff = targetFeatureClass.CreateFeatureBuffer();


                #region
                int tblx = sourceFeatureClass.FindField("tblx");

                int tdlybg_dlbm = targetFeatureClass.FindField("dlbm");



                List<TBLXConvert> tblxConvertColl = LoadTBLXConverts();
                #endregion

                while ((sourceFeature = sourceFeatureCursor.NextFeature()) != null)
                {


                    string tblx_val = string.Empty;
                    // A missing tblx field leaves tblx_val empty. An empty value then matches only
                    // a config item whose FieldValue is empty.
                    if (tblx > 0)
                    {
                        tblx_val = sourceFeature.get_Value(tblx).ToTrim();
                    }

                    // With an empty config list, dlbm is never written, so every inserted feature
                    // keeps the buffer's initial dlbm.
                    if (tblxConvertColl.Count > 0)
                    {
                        TBLXConvert tblxConvert = tblxConvertColl.FirstOrDefault(x => x.FieldValue == tblx_val);

                        // When no mapping matches, dlbm is cleared, as the buffer is reused.
                        if (tblxConvert != null)
                        {
                            featureBuff.set_Value(tdlybg_dlbm, tblxConvert.DLBM);
                        }
                        else
                        {
                            featureBuff.set_Value(tdlybg_dlbm, DBNull.Value);
                        }
                    }

                    featureBuff.Shape = sourceFeature.ShapeCopy;//创建要素

                    tempFeatureCursor.InsertFeature(featureBuff);
                }
                tempFeatureCursor.Flush();

                if (featureClassLoad != null)
                    featureClassLoad.LoadOnlyMode = false;
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (tempFeatureCursor != null)
                    Marshal.ReleaseComObject(tempFeatureCursor);
                if (sourceFeatureCursor != null)
                    Marshal.ReleaseComObject(sourceFeatureCursor);
            }
        }

        /// <summary>
        /// Copies the features that match pFilter, writes DLBM, GDLX and ZZSXDM by name, and
        /// derives CZCSXM. InitData passes it the dissolved union of the change features and
        /// CZCDYD, filtered to pieces from the change layer. Unlike the two methods above, it does
        /// not switch load-only mode.
        /// </summary>
        public bool BGFcToFc(IFeatureClass sourceFeatureClass, IFeatureClass targetFeatureClass, IQueryFilter pFilter)
        {
            IFeatureCursor sourceFeatureCursor = null;
            IFeatureCursor tempFeatureCursor = null;
            IFeature sourceFeature = null;
            try
            {
                if (sourceFeatureClass == null || targetFeatureClass == null)
                    return false;
                //只写入以下字段
                List<string> writeFields = new List<string>() { "DLBM", "GDLX", "ZZSXDM" };
                //存储写入的字段
                Dictionary<int, int> setFieldDictionary = new Dictionary<int, int>();
                // Target-to-source index pairs are built once, before the loop. A target field is
                // skipped when it is the shape or OID field, contains the shape field name, is not
                // editable, or is not exactly one of the three names.
                for (int setFieldIndex = 0; setFieldIndex < targetFeatureClass.Fields.FieldCount; setFieldIndex++)
                {
                    IField tempField = targetFeatureClass.Fields.Field[setFieldIndex];
                    if ((tempField.Name == targetFeatureClass.ShapeFieldName || tempField.Name.Contains(targetFeatureClass.ShapeFieldName) || tempField.Name == targetFeatureClass.OIDFieldName || !tempField.Editable) || !writeFields.Contains(tempField.Name))
                        continue;
                    int fieldIndex = sourceFeatureClass.Fields.FindField(tempField.Name);
                    // An index of 0 is treated like -1, so a source field at position 0 is never
                    // copied.
                    if (fieldIndex > 0)
                        setFieldDictionary.Add(setFieldIndex, fieldIndex);
                }
                sourceFeatureCursor = sourceFeatureClass.Search(pFilter, true);//复杂的情况只执行一次

                tempFeatureCursor = targetFeatureClass.Insert(true);//批量插入向图层或者表中插入数据以往目标图层中加入数据。
                int czc = sourceFeatureClass.FindField("CZCLX");

                int czcsxm_1 = sourceFeatureClass.FindField("CZCSXM");
                int czcsxm_2 = targetFeatureClass.FindField("CZCSXM");

                int dlbm = sourceFeatureClass.FindField("DLBM");
                IFeatureBuffer createBuffer = targetFeatureClass.CreateFeatureBuffer();
                while ((sourceFeature = sourceFeatureCursor.NextFeature()) != null)
                {


                    foreach (KeyValuePair<int, int> fieldSet in setFieldDictionary)
                    {
                        createBuffer.set_Value(fieldSet.Key, sourceFeature.get_Value(fieldSet.Value));
                    }
                    #region 特殊赋值

                    var val = sourceFeature.get_Value(dlbm).ToTrim();

                    List<string> values = new List<string> { "0508", "05H1", "0701", "0809", "0810", "0810A", "08H1", "08H2", "08H2A", "1004", "1005", "1201" };

                    // CZCSXM comes from the first non-blank of source CZCSXM and CZCLX. Only when
                    // both are blank is it derived from DLBM.
                    string ss = string.IsNullOrEmpty(sourceFeature.get_Value(czcsxm_1).ToTrim()) ? sourceFeature.get_Value(czc).ToTrim() : sourceFeature.get_Value(czcsxm_1).ToTrim();

                    // Worked case with CZCSXM and CZCLX blank: DLBM 0702 gives 202, 0601 gives
                    // 204, and 0810A gives 203 because it is in the list. The prefix tests and the
                    // list do not overlap, so at most one assignment applies. A DLBM that matches
                    // none of them leaves ss blank, and blank is written.
                    if (ss.IsNullOrEmpty())
                    {
                        if (val.StartsWith("06"))
                            ss = "204";
                        if (val.StartsWith("09"))
                            ss = "205";
                        if (val == "0702")
                            ss = "202";
                        if (values.Contains(val))
                            ss = "203";

                    }


                    createBuffer.set_Value(czcsxm_2, ss);
                    #endregion



                    createBuffer.Shape = sourceFeature.ShapeCopy;
                    tempFeatureCursor.InsertFeature(createBuffer);
                }

                tempFeatureCursor.Flush();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (tempFeatureCursor != null)
                    Marshal.ReleaseComObject(tempFeatureCursor);
                if (sourceFeature != null)
                    Marshal.ReleaseComObject(sourceFeature);
                if (sourceFeatureCursor != null)
                    Marshal.ReleaseComObject(sourceFeatureCursor);
            }
        }
    }
}
