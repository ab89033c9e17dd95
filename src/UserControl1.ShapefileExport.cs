/*
 * Provides the shapefile export and field-mapping helpers used by the per-county split, plus a
 * factory for temporary geodatabases. ExportFeaturesToShp builds a shapefile schema from the
 * source fields and creates the class. It then asks GetMatchFieldsDictionary for a
 * target-to-source index map and adds the renamed fields to it. Finally it copies each matching
 * feature through a buffered insert cursor while updating ProgressHelper. CreateTempDB empties a
 * per-type temp folder, makes a subfolder and copies the TempGDB.gdb template into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Windows;
using Aspose.Cells;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geometry;
using ExcelDataReader;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.AE.GPHelper;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Platform.Helper;
using KGIS.Framework.ThreadManager;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.Helper;
using Microsoft.Win32;
using WpfApp1.Helper;
using WpfApp1.Model;
using Path = System.IO.Path;





namespace WpfApp1
{
    public partial class UserControl1
    {
        /// <summary>
        /// Writes the matching features to a new shapefile &lt;fileName&gt; in folder. Fields are
        /// renamed to 10 characters and blob and raster fields are dropped; errors are shown and
        /// logged, not rethrown.
        /// </summary>
        public static void ExportFeaturesToShp(IFeatureClass pSourceFeatureClass, IQueryFilter pQueryFilter, string folder, string fileName)
        {
            IWorkspaceFactory pToWorkspaceFactory = null;
            IFeatureWorkspace pToWS = null;
            IFeatureCursor pFeatureCursor = null;
            IFeatureClass pFeatureClassTo = null;
            IFeatureCursor pFeatureClassToCursor = null;

            int count = 0;
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The count uses the same filter as the search, so the progress bar's maximum
                // matches the rows the cursor returns.
                count = pSourceFeatureClass.FeatureCount(pQueryFilter);
                pFeatureCursor = pSourceFeatureClass.Search(pQueryFilter, true);
                //创建工作空间
                pToWorkspaceFactory = new ShapefileWorkspaceFactory();
                // A shapefile workspace is the folder itself, and the new class becomes
                // <fileName>.shp with its companion files there. btn_FG_Click empties the folder
                // before calling, so the name is free.
                pToWS = (IFeatureWorkspace)pToWorkspaceFactory.OpenFromFile(folder, 0);


                IFields toFields = new Fields();
                IFieldsEdit fieldsEdit = (IFieldsEdit)toFields;

                List<string> fieldNameList = new List<string>();
                // Shortened target name -> index of its source field.
                Dictionary<string, int> renamedFields = new Dictionary<string, int>();
                //添加属性字段
                for (int i = 0; i < pSourceFeatureClass.Fields.FieldCount; i++)
                {
                    IField sourceField = pSourceFeatureClass.Fields.Field[i];
                    if (sourceField.Type == esriFieldType.esriFieldTypeBlob)
                        continue;
                    if (sourceField.Type == esriFieldType.esriFieldTypeRaster)
                        continue;
                    // The geometry field is named Shape here and takes the source shape type, plus
                    // the spatial reference when the source is a geodataset.
                    if (sourceField.Type == esriFieldType.esriFieldTypeGeometry)
                    {
                        IField addField = new FieldClass();
                        IFieldEdit addFieldEdit = (IFieldEdit)addField;
                        addFieldEdit.Name_2 = "Shape";
                        addFieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;
                        IGeometryDef sourceGeometryDef = new GeometryDefClass();
                        IGeometryDefEdit sourceGeoDefEdit = (IGeometryDefEdit)sourceGeometryDef;
                        sourceGeoDefEdit.GeometryType_2 = pSourceFeatureClass.ShapeType;
                        if (pSourceFeatureClass is IGeoDataset)
                        {
                            sourceGeoDefEdit.SpatialReference_2 = (pSourceFeatureClass as IGeoDataset).SpatialReference;
                        }
                        addFieldEdit.GeometryDef_2 = sourceGeometryDef;
                        fieldsEdit.AddField(addField);
                    }
                    else
                    {

                        IField tempField = new FieldClass();
                        IFieldEdit tempFieldEdit = (IFieldEdit)tempField;
                        // Length is copied from the source. The one alias tested here gets ten
                        // extra characters.
                        tempFieldEdit.Length_2 = sourceField.Length;
                        if (sourceField.AliasName == "种植属性名称")
                        {
                            tempFieldEdit.Length_2 = sourceField.Length + 10;
                        }
                        // Shapefile field names are limited to 10 characters, so longer names are
                        // cut and made unique with a numeric suffix. For example, ABCDEFGHIJKL
                        // becomes ABCDEFGHIJ. If that name is taken it becomes ABCDEFGHI1, then
                        // ABCDEFGHI2. At r 10 the suffix needs two characters, giving ABCDEFGH10.
                        if (sourceField.Name.Length > 10)
                        {
                            string rename = sourceField.Name.Substring(0, 10);

                            int r = 1;
                            while (fieldNameList.Contains(rename))
                            {
                                string rValue = r.ToString();
                                rename = rename.Remove(10 - rValue.Length) + rValue;
                                r++;
                            }

                            tempFieldEdit.Name_2 = rename;
                            renamedFields.Add(rename, i);
                        }
                        else
                        {
                            tempFieldEdit.Name_2 = sourceField.Name;
                        }

                        // Every final name is recorded here, so each collision check sees all
                        // names given to earlier fields.
                        fieldNameList.Add(tempFieldEdit.Name_2);

                        tempFieldEdit.AliasName_2 = sourceField.AliasName;

                        tempFieldEdit.Type_2 = sourceField.Type;

                        fieldsEdit.AddField(tempField);
                    }
                }
                //创建要素
                pFeatureClassTo = pToWS.CreateFeatureClass(fileName, toFields, null, null, pSourceFeatureClass.FeatureType, "SHAPE", "");

                //获得目标要素类的指针

                pFeatureClassToCursor = pFeatureClassTo.Insert(true);
                //开始写入要素类
                int rowcount = 0;
                ProgressHelper.CountProgress = count;//进度条设置满进度值

                Dictionary<int, int> toTargetFields = new Dictionary<int, int>();
                // Passes isGetRequired as true, so required but editable source fields are matched
                // too; truncated names are then matched to the source fields they came from.
                GetMatchFieldsDictionary(pSourceFeatureClass, pFeatureClassTo, ref toTargetFields, true);//获取目标要素类与源要素类的匹配字段
                // GetMatchFieldsDictionary matches exact names, so a cut name usually finds no
                // source field. This loop adds those pairs, overwriting any pair a same-named
                // source field produced.
                foreach (KeyValuePair<string, int> renamed in renamedFields)
                    toTargetFields[pFeatureClassTo.FindField(renamed.Key)] = renamed.Value;
                IFeatureBuffer targetFeatureBuffer = pFeatureClassTo.CreateFeatureBuffer();
                IFeature sourceFeature = null;
                while ((sourceFeature = pFeatureCursor.NextFeature()) != null)
                {
                    targetFeatureBuffer.Shape = sourceFeature.Shape;

                    //赋值字段
                    foreach (KeyValuePair<int, int> pair in toTargetFields)
                    {
                        // DBNull is written as null, and every mapped field is written on every
                        // row. No mapped value therefore carries over from the previous feature in
                        // the reused buffer.
                        if (sourceFeature.get_Value(pair.Value) != DBNull.Value)
                        {
                            targetFeatureBuffer.set_Value(pair.Key, sourceFeature.get_Value(pair.Value));
                        }
                        else
                        {
                            targetFeatureBuffer.set_Value(pair.Key, null);
                        }
                    }

                    pFeatureClassToCursor.InsertFeature(targetFeatureBuffer);
                    rowcount++;
                    // Progress is updated every 100 rows and on the last row. With count 250 it
                    // reports 100, 200 and 250.
                    if (rowcount % 100 == 0 || rowcount == count)
                    {
                        ProgressHelper.CurrentProgress = rowcount;
                    }
                }
                pFeatureClassToCursor.Flush();
                ProgressHelper.CloseProcessBar();

                // After the write, schema locking is turned off on the shapefile factory. The COM
                // objects are then released in finally.
                IWorkspaceFactoryLockControl pWorkspaceFactoryLockControl = (IWorkspaceFactoryLockControl)pToWorkspaceFactory;
                if (pWorkspaceFactoryLockControl.SchemaLockingEnabled)
                    pWorkspaceFactoryLockControl.DisableSchemaLocking();
            }
            catch (Exception ex)
            {
                // Errors are shown and logged, not thrown. The shapefile may then exist with only
                // part of the rows.
                ProgressHelper.CloseProcessBar();
                MessageHelper.ShowError("导出SHAPE文件出错:" + ex.Message);
                LogAPI.Debug("导出SHAPE文件出错，可能的原因是：" + ex.Message);
            }
            finally
            {
                if (pFeatureCursor != null)
                {
                    Marshal.ReleaseComObject(pFeatureCursor);
                }
                if (pFeatureClassTo != null)
                {
                    Marshal.ReleaseComObject(pFeatureClassTo);
                }
                if (pFeatureClassToCursor != null)
                {
                    Marshal.ReleaseComObject(pFeatureClassToCursor);
                }
                if (pToWS != null)
                {
                    Marshal.ReleaseComObject(pToWS);
                }

                if (pToWorkspaceFactory != null)
                {
                    Marshal.ReleaseComObject(pToWorkspaceFactory);
                }
            }
        }

        /// <summary>
        /// Maps target index to source index for target fields that are editable and not required
        /// and whose exact name exists in the source. A required or non-editable source field is
        /// accepted only when isGetRequired is true. Add throws if the target index is already
        /// present, so callers pass an empty dictionary.
        /// </summary>
        public static void GetMatchFieldsDictionary(IClass pSourceClass, IClass pTargetClass, ref Dictionary<int, int> dicMatchFields, bool isGetRequired = false)
        {
            for (int i = 0; i < pTargetClass.Fields.FieldCount; i++)
            {
                IField targetField = pTargetClass.Fields.get_Field(i);
                //不是必填字段并且可编辑
                if (targetField.Required == false && targetField.Editable == true)
                {
                    int sourceFieldIndex = pSourceClass.Fields.FindField(targetField.Name);
                    // Shapefile names stop at ten characters, so a target SHAPE_Leng is paired
                    // with a source SHAPE_Length.
                    if (targetField.Name == "SHAPE_Leng")
                    {
                        sourceFieldIndex = pSourceClass.Fields.FindField("SHAPE_Length");
                    }
                    if (sourceFieldIndex > -1)
                    {
                        IField sourceField = pSourceClass.Fields.get_Field(sourceFieldIndex);

                        if (sourceField.Required == false && sourceField.Editable == true)
                        {
                            // A field named OIDCOPY that also matched by name is mapped to the
                            // object id below.
                            dicMatchFields.Add(i, sourceFieldIndex);
                        }
                        else if (isGetRequired == true)
                        {
                            dicMatchFields.Add(i, sourceFieldIndex);
                        }
                    }
                }

                //添加OID和原始OID列表的匹配，由于原始OID这里命名固定为：OIDCOPY，这里暂时无法改进类型库工具，否则源要素类对应的属性名无法抓取
                if (targetField.Name.Equals("OIDCOPY", StringComparison.CurrentCultureIgnoreCase))
                {
                    // This runs for every target field, even required or non-editable ones. It
                    // overwrites any pair set above with the source object id column.
                    dicMatchFields[i] = pSourceClass.FindField(pSourceClass.OIDFieldName);
                }
            }
        }

        /// <summary>
        /// 创建临时数据库
        /// </summary>
        /// <param name="pType"></param>
        /// <param name="pSubType"></param>
        /// <returns></returns>
        public virtual string CreateTempDB(string pType, string pSubType = "")
        {
            // Returns the new subfolder, not the geodatabase path, so the database is at <returned
            // folder>\TempGDB.gdb. The temp root is under the process's current directory, while
            // the template comes from the application path.
            string folderName = string.Empty;
            try
            {
                string tempFolder = Directory.GetCurrentDirectory() + "\\Temp\\" + pType;
                if (!Directory.Exists(tempFolder))
                    Directory.CreateDirectory(tempFolder);

                try
                {
                    // Every call empties the whole <pType> folder, removing databases made by
                    // earlier calls for the same type. Errors such as locked files are ignored.
                    ClearDirectory(tempFolder);
                }

                catch
                {

                }

                // Without pSubType, the subfolder is a 17-digit timestamp down to the millisecond.
                // Two calls within the same millisecond therefore share one folder.
                string subFolderName = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                string outPutFolder = Path.Combine(tempFolder, string.IsNullOrWhiteSpace(pSubType) ? subFolderName : pSubType);
                if (!Directory.Exists(outPutFolder))
                {
                    Directory.CreateDirectory(outPutFolder);
                }
                string filePath = Path.Combine(outPutFolder, "TempGDB.gdb");
                string template = Path.Combine(SysAppPath.GetCurrentAppPath(), "Template", "TempGDB.gdb");
                // CopyDirectory copies the template's contents into TempGDB.gdb itself and
                // overwrites existing files. DirectoryCopy, by contrast, nests the source folder
                // under the target.
                UserControl1.CopyDirectory(template, filePath, true);
                folderName = outPutFolder;
            }
            catch (Exception ex)
            {
                Console.WriteLine("创建临时数据库失败！" + ex.Message);
                throw ex;
            }
            return folderName;
        }
    }
}
