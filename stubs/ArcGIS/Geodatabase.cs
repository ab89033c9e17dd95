// Stand-in for ArcGIS Engine (ESRI.ArcGIS.Geodatabase), which can't be had here: a plain in-memory
// stand-in. It reads and writes no file, evaluates no where clause and computes no geometry; a
// workspace per path keeps the feature classes created or opened in it and their features.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFeatureType
    {
        esriFTSimple
    }

    public interface IWorkspace
    {
    }

    public interface IFeatureDataset
    {
    }

    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string name);
        IFeatureClass CreateFeatureClass(string name, IFields fields, object clsid, object extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword);
    }

    public interface IWorkspaceFactory
    {
        IWorkspace OpenFromFile(string fileName, int hWnd);
    }

    public interface IWorkspaceFactoryLockControl
    {
        bool SchemaLockingEnabled { get; }
        void DisableSchemaLocking();
    }

    public interface IGeoDataset
    {
        ISpatialReference SpatialReference { get; }
    }

    public interface IQueryFilter
    {
        string WhereClause { get; set; }
        string SubFields { get; set; }
    }

    public class QueryFilterClass : IQueryFilter
    {
        public string WhereClause { get; set; }
        public string SubFields { get; set; }
    }

    public interface IClass
    {
        IFields Fields { get; }
        string OIDFieldName { get; }
        int FindField(string name);
    }

    public interface IFeatureClass : IClass
    {
        esriGeometryType ShapeType { get; }
        esriFeatureType FeatureType { get; }
        IFeatureDataset FeatureDataset { get; }
        string ShapeFieldName { get; }
        int FeatureCount(IQueryFilter filter);
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
        IFeatureCursor Insert(bool useBuffering);
        IFeatureBuffer CreateFeatureBuffer();
    }

    public interface IFeatureClassLoad
    {
        bool LoadOnlyMode { get; set; }
    }

    public interface IFeatureBuffer
    {
        IGeometry Shape { get; set; }
        void set_Value(int index, object value);
    }

    public interface IFeature
    {
        IFields Fields { get; }
        IGeometry Shape { get; }
        IGeometry ShapeCopy { get; }
        object get_Value(int index);
    }

    public interface ICursor
    {
    }

    public interface IFeatureCursor
    {
        IFeature NextFeature();
        void InsertFeature(IFeatureBuffer buffer);
        void Flush();
    }

    /// <summary>
    /// The in-memory workspace of a path: the same path always gives the same workspace.
    /// </summary>
    public class Workspace : IWorkspace, IFeatureWorkspace
    {
        private static readonly Dictionary<string, Workspace> opened = new Dictionary<string, Workspace>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, FeatureClass> classes = new Dictionary<string, FeatureClass>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The spatial reference that the workspace's feature classes report.</summary>
        public ISpatialReference SpatialReference { get; set; }

        public static Workspace Open(string path)
        {
            // The key turns slashes into backslashes and drops trailing ones, so "C:/a/" and
            // "C:\a" share one workspace.
            string key = path.Replace('/', '\\').TrimEnd('\\');
            lock (opened)
            {
                Workspace workspace;
                if (!opened.TryGetValue(key, out workspace))
                    opened[key] = workspace = new Workspace();
                return workspace;
            }
        }

        /// <summary>A class the workspace does not hold yet is made empty, with OBJECTID and SHAPE.</summary>
        public IFeatureClass OpenFeatureClass(string name)
        {
            // Unlike ArcGIS, which throws when the named class does not exist, a missing class is
            // made here on first open.
            lock (classes)
            {
                FeatureClass featureClass;
                if (!classes.TryGetValue(name, out featureClass))
                {
                    Fields fields = new Fields();
                    fields.AddField(new FieldClass { Name = "OBJECTID", Type = esriFieldType.esriFieldTypeOID, Editable = false, Required = true });
                    fields.AddField(new FieldClass { Name = "SHAPE", Type = esriFieldType.esriFieldTypeGeometry, Required = true });
                    classes[name] = featureClass = new FeatureClass(this, fields);
                }
                return featureClass;
            }
        }

        /// <summary>Makes the class anew with the given fields, in place of one of the same name.</summary>
        public IFeatureClass CreateFeatureClass(string name, IFields fields, object clsid, object extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword)
        {
            // Unlike ArcGIS, which fails when the name is already taken, an existing class and all
            // its features are silently replaced.
            lock (classes)
            {
                return classes[name] = new FeatureClass(this, fields);
            }
        }
    }

    internal class FeatureClass : IFeatureClass, IGeoDataset, IFeatureClassLoad
    {
        private readonly Workspace workspace;
        private readonly List<Feature> features = new List<Feature>();
        private int nextObjectId = 1;

        public FeatureClass(Workspace workspace, IFields fields)
        {
            this.workspace = workspace;
            Fields = fields;
        }

        public IFields Fields { get; }
        /// <summary>
        /// Always polygon and "SHAPE", whatever shape field name and geometry definition were given
        /// at creation, unlike ArcGIS.
        /// </summary>
        public esriGeometryType ShapeType { get { return esriGeometryType.esriGeometryPolygon; } }
        public esriFeatureType FeatureType { get { return esriFeatureType.esriFTSimple; } }
        public IFeatureDataset FeatureDataset { get { return null; } }
        public string ShapeFieldName { get { return "SHAPE"; } }
        public ISpatialReference SpatialReference { get { return workspace.SpatialReference; } }
        public bool LoadOnlyMode { get; set; }

        public string OIDFieldName
        {
            get
            {
                int index = OIDIndex();
                return index < 0 ? "OBJECTID" : Fields.get_Field(index).Name;
            }
        }

        public int FindField(string name)
        {
            return Fields.FindField(name);
        }

        /// <summary>Every feature: the where clause is not evaluated.</summary>
        public int FeatureCount(IQueryFilter filter)
        {
            lock (features)
                return features.Count;
        }

        /// <summary>Every feature: the where clause is not evaluated.</summary>
        public IFeatureCursor Search(IQueryFilter filter, bool recycling)
        {
            // The recycling flag is ignored: each call hands out the stored feature objects
            // themselves, not one reused object as a recycling ArcGIS cursor does.
            lock (features)
                return new FeatureCursor(this, features.ToList());
        }

        public IFeatureCursor Insert(bool useBuffering)
        {
            return new FeatureCursor(this, new List<Feature>());
        }

        public IFeatureBuffer CreateFeatureBuffer()
        {
            return new Feature(Fields, Enumerable.Repeat((object)DBNull.Value, Fields.FieldCount).ToArray(), null);
        }

        internal void Add(Feature buffer)
        {
            // Values are cloned so later edits to the buffer don't change the stored feature; the
            // object id is set from a counter that never goes back, even after a class is
            // replaced.
            object[] values = (object[])buffer.Values.Clone();
            lock (features)
            {
                int index = OIDIndex();
                if (index >= 0)
                    values[index] = nextObjectId;
                nextObjectId++;
                features.Add(new Feature(Fields, values, buffer.Shape));
            }
        }

        private int OIDIndex()
        {
            for (int i = 0; i < Fields.FieldCount; i++)
            {
                if (Fields.get_Field(i).Type == esriFieldType.esriFieldTypeOID)
                    return i;
            }
            return -1;
        }
    }

    internal class Feature : IFeature, IFeatureBuffer
    {
        public Feature(IFields fields, object[] values, IGeometry shape)
        {
            Fields = fields;
            Values = values;
            Shape = shape;
        }

        public IFields Fields { get; }
        public object[] Values { get; }
        public IGeometry Shape { get; set; }
        /// <summary>
        /// Returns the same object as Shape, unlike ArcGIS, where ShapeCopy gives an independent
        /// copy.
        /// </summary>
        public IGeometry ShapeCopy { get { return Shape; } }

        public object get_Value(int index)
        {
            return Values[index];
        }

        public void set_Value(int index, object value)
        {
            Values[index] = value ?? DBNull.Value;
        }
    }

    internal class FeatureCursor : IFeatureCursor, ICursor
    {
        private readonly FeatureClass featureClass;
        private readonly Queue<Feature> pending;

        public FeatureCursor(FeatureClass featureClass, List<Feature> features)
        {
            this.featureClass = featureClass;
            pending = new Queue<Feature>(features);
        }

        public IFeature NextFeature()
        {
            return pending.Count == 0 ? null : pending.Dequeue();
        }

        public void InsertFeature(IFeatureBuffer buffer)
        {
            // The feature is stored at once, whatever useBuffering was, so Flush has nothing to
            // do.
            featureClass.Add((Feature)buffer);
        }

        public void Flush()
        {
        }
    }

    public interface IDataStatistics
    {
        string Field { get; set; }
        ICursor Cursor { get; set; }
        IEnumerator UniqueValues { get; }
    }

    public class DataStatisticsClass : IDataStatistics
    {
        public string Field { get; set; }
        public ICursor Cursor { get; set; }

        /// <summary>The distinct non-null values of Field over the cursor's features.</summary>
        public IEnumerator UniqueValues
        {
            get
            {
                List<object> values = new List<object>();
                IFeatureCursor cursor = (IFeatureCursor)Cursor;
                IFeature feature;
                while ((feature = cursor.NextFeature()) != null)
                {
                    int index = feature.Fields.FindField(Field);
                    object value = index < 0 ? DBNull.Value : feature.get_Value(index);
                    if (value != DBNull.Value && !values.Contains(value))
                        values.Add(value);
                }
                return values.GetEnumerator();
            }
        }
    }
}
