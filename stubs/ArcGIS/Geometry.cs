// Stand-in for ArcGIS Engine (ESRI.ArcGIS.Geometry), which can't be had here: a plain in-memory
// stand-in that computes no geometry. Shapes and spatial references are only handed on.
namespace ESRI.ArcGIS.Geometry
{
    public interface IGeometry
    {
    }

    public interface ISpatialReference
    {
    }

    public enum esriGeometryType
    {
        esriGeometryPolygon
    }
}
