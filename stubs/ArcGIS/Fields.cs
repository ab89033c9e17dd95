// Stand-in for ArcGIS Engine (ESRI.ArcGIS.Geodatabase fields), which can't be had here: a plain
// in-memory stand-in holding field descriptions.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType
    {
        esriFieldTypeOID,
        esriFieldTypeGeometry,
        esriFieldTypeBlob,
        esriFieldTypeRaster
    }

    public interface IField
    {
        string Name { get; }
        string AliasName { get; }
        esriFieldType Type { get; }
        int Length { get; }
        bool Editable { get; }
        bool Required { get; }
    }

    public interface IFieldEdit
    {
        string Name_2 { get; set; }
        string AliasName_2 { set; }
        esriFieldType Type_2 { set; }
        int Length_2 { set; }
        IGeometryDef GeometryDef_2 { set; }
    }

    public class FieldClass : IField, IFieldEdit
    {
        private string aliasName;

        public string Name { get; set; }
        public string AliasName { get { return aliasName ?? Name; } }
        public esriFieldType Type { get; set; }
        public int Length { get; set; }
        public bool Editable { get; set; } = true;
        public bool Required { get; set; }

        public string Name_2 { get { return Name; } set { Name = value; } }
        public string AliasName_2 { set { aliasName = value; } }
        public esriFieldType Type_2 { set { Type = value; } }
        public int Length_2 { set { Length = value; } }
        /// <summary>
        /// The geometry definition is stored but never read, so it has no effect on created
        /// classes, unlike ArcGIS, where it sets the shape field's geometry type and spatial
        /// reference.
        /// </summary>
        public IGeometryDef GeometryDef_2 { set; private get; }
    }

    public interface IFields
    {
        int FieldCount { get; }
        IList<IField> Field { get; }
        IField get_Field(int index);
        int FindField(string name);
    }

    public interface IFieldsEdit
    {
        void AddField(IField field);
    }

    public class Fields : IFields, IFieldsEdit
    {
        private readonly List<IField> fields = new List<IField>();

        public int FieldCount { get { return fields.Count; } }
        public IList<IField> Field { get { return fields; } }

        public IField get_Field(int index)
        {
            return fields[index];
        }

        /// <summary>The index of the field of that name, case ignored; -1 when there is none.</summary>
        public int FindField(string name)
        {
            return fields.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void AddField(IField field)
        {
            fields.Add(field);
        }
    }

    public interface IGeometryDef
    {
    }

    public interface IGeometryDefEdit
    {
        esriGeometryType GeometryType_2 { set; }
        ISpatialReference SpatialReference_2 { set; }
    }

    public class GeometryDefClass : IGeometryDef, IGeometryDefEdit
    {
        public esriGeometryType GeometryType_2 { set; private get; }
        public ISpatialReference SpatialReference_2 { set; private get; }
    }
}
