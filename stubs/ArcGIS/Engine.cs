// Stand-in for ArcGIS Engine (data sources, layers and geoprocessing), which can't be had here: a
// plain stand-in. The shapefile factory opens the in-memory workspace of a folder, and the
// geoprocessor runs no tool: it reports every run as succeeded.
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.DataSourcesFile
{
    public class ShapefileWorkspaceFactory : IWorkspaceFactory, IWorkspaceFactoryLockControl
    {
        public bool SchemaLockingEnabled { get; private set; } = true;

        /// <summary>
        /// Reads nothing from disk and ignores hWnd, unlike ArcGIS, which opens the shapefile
        /// folder; here the same path gives the shared in-memory workspace.
        /// </summary>
        public IWorkspace OpenFromFile(string fileName, int hWnd)
        {
            return Workspace.Open(fileName);
        }

        public void DisableSchemaLocking()
        {
            SchemaLockingEnabled = false;
        }
    }

    public class ShapefileWorkspaceFactoryClass : ShapefileWorkspaceFactory
    {
    }
}

namespace ESRI.ArcGIS.Carto
{
    public interface IFeatureLayer
    {
        IFeatureClass FeatureClass { get; set; }
        string Name { get; set; }
    }

    public class FeatureLayerClass : IFeatureLayer
    {
        public IFeatureClass FeatureClass { get; set; }
        public string Name { get; set; }
    }
}

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriJobStatus
    {
        esriJobSucceeded
    }
}

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGeoProcessorResult
    {
        ESRI.ArcGIS.esriSystem.esriJobStatus Status { get; }
    }
}

namespace ESRI.ArcGIS.DataManagementTools
{
    public class RepairGeometry
    {
        public object in_features { get; set; }
        public object delete_null { get; set; }
    }
}

namespace ESRI.ArcGIS.Geoprocessor
{
    public class Geoprocessor
    {
        private readonly List<string> messages = new List<string>();

        public int MessageCount { get { return messages.Count; } }

        public string GetMessage(int index)
        {
            return messages[index];
        }

        /// <summary>
        /// Runs no tool and always reports esriJobSucceeded, unlike ArcGIS, which runs the tool and
        /// can report failure.
        /// </summary>
        public object Execute(object process, object trackCancel)
        {
            messages.Add("Executed " + process.GetType().Name);
            return new Result();
        }

        private class Result : ESRI.ArcGIS.Geoprocessing.IGeoProcessorResult
        {
            public ESRI.ArcGIS.esriSystem.esriJobStatus Status { get { return ESRI.ArcGIS.esriSystem.esriJobStatus.esriJobSucceeded; } }
        }
    }
}
