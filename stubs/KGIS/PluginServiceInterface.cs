// Stand-in for the maker's plugin interface (Kingo.PluginServiceInterface), which can't be had
// here. The change engine is a host program: ProcesHelper is a plain stand-in that computes no
// change and writes nothing; it only checks that the project file exists.
using System;
using System.IO;
using System.Xml.Serialization;
using Kingo.PluginServiceInterface.Model;

namespace Kingo.PluginServiceInterface.Model
{
    public class IDGParameter
    {
        public string StrProjInfo { get; set; }
        public bool ExeDLTB { get; set; }
        public bool AllowPDFZ { get; set; }
        public bool AllowUnion { get; set; }
        public bool AutoCalcGDKCSX { get; set; }
        public bool AutoSetGDLX { get; set; }
        public bool ExeGDDB { get; set; }
        public bool ExeZLHZ { get; set; }
    }

    public class ProjectInfo
    {
        public string CODE { get; set; }
        public string ProjDir { get; set; }
        public string ProjName { get; set; }
        public string ProjSuffix { get; set; }
        public string ZLDatabase { get; set; }
        public string BGDatabase { get; set; }
        public string NMDatabase { get; set; }
        public string JCKPath { get; set; }

        /// <summary>Writes the project as XML to ProjDir\ProjName+ProjSuffix.</summary>
        public void Save()
        {
            using (FileStream stream = File.Create(Path.Combine(ProjDir, ProjName + ProjSuffix)))
                new XmlSerializer(typeof(ProjectInfo)).Serialize(stream, this);
        }
    }
}

namespace Kingo.PluginServiceInterface
{
    public class ProcesHelper
    {
        public static ProcesHelper Instance { get; } = new ProcesHelper();

        public Action<object> ProgressHandle { get; set; }

        public string ExeGPForProces2(IDGParameter parameter)
        {
            if (!File.Exists(parameter.StrProjInfo))
                return "Err: the project file " + parameter.StrProjInfo + " is missing.";
            return "The change engine stand-in ran the project " + parameter.StrProjInfo + ".";
        }
    }
}
