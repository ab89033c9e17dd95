// Stand-in for the maker's KGIS framework (KGIS.Framework.AE), which can't be had here: a plain
// stand-in over the in-memory ArcGIS Engine stand-in. Its geoprocessing runs no tool: the output
// class holds a copy of the first input's features.
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using KGIS.Framework.AE.Enum;

namespace KGIS.Framework.AE.Enum
{
    public enum WorkspaceTypeEnum
    {
        ESRIFILEGDB
    }
}

namespace KGIS.Framework.AE
{
    public interface IWorkspaceAPI
    {
        IWorkspace CurrentWorkspace { get; }
        IFeatureClassAPI OpenFeatureClass(string name);
        IFeatureClassAPI CreateFeatureClass(string name, ISpatialReference spatialReference, IFields fields);
        IFeatureClassAPI CreateFeatureClass(string name, IFeatureDataset featureDataset, ISpatialReference spatialReference, esriGeometryType geometryType, IFields fields);
        void CloseWorkspace(bool release);
    }

    public class WorkspaceAPI : IWorkspaceAPI
    {
        private readonly Workspace workspace;

        public WorkspaceAPI(string path, WorkspaceTypeEnum type, bool editable = false)
        {
            workspace = Workspace.Open(path);
        }

        public IWorkspace CurrentWorkspace { get { return workspace; } }

        public IFeatureClassAPI OpenFeatureClass(string name)
        {
            return new FeatureClassAPI(workspace.OpenFeatureClass(name));
        }

        public IFeatureClassAPI CreateFeatureClass(string name, ISpatialReference spatialReference, IFields fields)
        {
            return new FeatureClassAPI(workspace.CreateFeatureClass(name, fields, null, null, esriFeatureType.esriFTSimple, "SHAPE", ""));
        }

        public IFeatureClassAPI CreateFeatureClass(string name, IFeatureDataset featureDataset, ISpatialReference spatialReference, esriGeometryType geometryType, IFields fields)
        {
            return CreateFeatureClass(name, spatialReference, fields);
        }

        /// <summary>The in-memory workspace holds nothing to release.</summary>
        public void CloseWorkspace(bool release)
        {
        }
    }

    public interface IFeatureClassAPI
    {
        IFeatureClass FeatureClass { get; }
        void FcToFc(IFeatureClass target, IQueryFilter filter, bool useBuffering);
        void CloseFeatureClass();
    }

    public class FeatureClassAPI : IFeatureClassAPI
    {
        public FeatureClassAPI(IFeatureClass featureClass)
        {
            FeatureClass = featureClass;
        }

        public IFeatureClass FeatureClass { get; }

        /// <summary>Copies the features that Search gives into target, field by same-named field.</summary>
        public void FcToFc(IFeatureClass target, IQueryFilter filter, bool useBuffering)
        {
            IFeatureCursor source = FeatureClass.Search(filter, true);
            IFeatureCursor insert = target.Insert(useBuffering);
            IFeatureBuffer buffer = target.CreateFeatureBuffer();
            IFeature feature;
            while ((feature = source.NextFeature()) != null)
            {
                buffer.Shape = feature.ShapeCopy;
                for (int i = 0; i < target.Fields.FieldCount; i++)
                {
                    IField field = target.Fields.get_Field(i);
                    int index = feature.Fields.FindField(field.Name);
                    if (field.Editable && field.Type != esriFieldType.esriFieldTypeGeometry && index >= 0)
                        buffer.set_Value(i, feature.get_Value(index));
                }
                insert.InsertFeature(buffer);
            }
            insert.Flush();
        }

        public void CloseFeatureClass()
        {
        }
    }

    public static class GeoDBAPI
    {
        public static void SetGeoDatasetSpatialReference(IWorkspace workspace, ISpatialReference spatialReference, double tolerance)
        {
            ((Workspace)workspace).SpatialReference = spatialReference;
        }

        public static ISpatialReference GetGeoDatasetSpatialReference(IWorkspace workspace)
        {
            return ((Workspace)workspace).SpatialReference;
        }
    }
}

namespace KGIS.Framework.AE.GPHelper
{
    public enum EnumGPType
    {
        unionGP,
        DissolveGeo,
        ErasekIENBgfw
    }

    public class GPParamClass
    {
        public IFeatureLayer FirstFeatureLayer { get; set; }
        public IFeatureLayer SecondFeatureLayer { get; set; }
        public string OutFeatureClassPath { get; set; }
        public bool IsGetOutPutFeature { get; set; }
        public EnumGPType GPType { get; set; }
    }

    public class GPHelper
    {
        public static GPHelper Instance { get; } = new GPHelper();

        /// <summary>
        /// Makes the class at OutFeatureClassPath (workspace: the folder part, name: the last part)
        /// with a copy of the first input's features, and sets outLayer to a layer over it.
        /// </summary>
        public void ExeGPForProces(GPParamClass param, ref IFeatureLayer outLayer)
        {
            string path = param.OutFeatureClassPath;
            int cut = path.LastIndexOfAny(new[] { '\\', '/' });
            string name = path.Substring(cut + 1);
            IFeatureClass source = param.FirstFeatureLayer.FeatureClass;
            IFeatureClassAPI output = new WorkspaceAPI(path.Substring(0, cut), WorkspaceTypeEnum.ESRIFILEGDB).CreateFeatureClass(name, null, source.Fields);
            // GPType and SecondFeatureLayer are never read, so any operation gives just a copy of
            // the first layer's features rather than a result built from both inputs.
            new FeatureClassAPI(source).FcToFc(output.FeatureClass, null, true);
            if (param.IsGetOutPutFeature)
                outLayer = new FeatureLayerClass { FeatureClass = output.FeatureClass, Name = name };
        }
    }
}

namespace KGIS.Framework.AE.Helper
{
    public static class GeoprocessorHelper
    {
        public static void UnionAnalysis(GPHelper.GPParamClass param, ref IFeatureLayer outLayer, string tolerance)
        {
            GPHelper.GPHelper.Instance.ExeGPForProces(param, ref outLayer);
        }
    }
}
