/*
 * PLC files of an EPLAN project: finding one by name and reading it. A PLC file is XML:
 * <PLCData FunctionText="macro path" ManagingProject="x.elk"> with up to five <PLCInfo PLCName>,
 * each holding <PLCSeriesInfo PLCSeriesName> with <PLCMode PLCModeName PLCModeValue> entries.
 */
using Eplan.EplApi.DataModel;
using Form.Model;
using Stylet;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Form.Services
{
    public static class PLCFileService
    {
        public class Resolution
        {
            /// <summary>The PLC file found; null when there is none.</summary>
            public string AbsolutePath { get; set; }
        }

        /// <summary>
        /// Finds a PLC file: a rooted name that exists, else the name under the project's folder,
        /// else the first file of that name anywhere below the project's folder.
        /// </summary>
        public static Resolution Resolve(Project project, string name)
        {
            var result = new Resolution();
            if (string.IsNullOrWhiteSpace(name)) return result;
            if (Path.IsPathRooted(name))
            {
                result.AbsolutePath = File.Exists(name) ? name : null;
                return result;
            }
            string folder = string.IsNullOrWhiteSpace(project?.ProjectLinkFilePath) ? null : Path.GetDirectoryName(project.ProjectLinkFilePath);
            if (folder == null || !Directory.Exists(folder)) return result;
            string direct = Path.Combine(folder, name);
            result.AbsolutePath = File.Exists(direct) ? direct
                : Directory.EnumerateFiles(folder, Path.GetFileName(name), SearchOption.AllDirectories).FirstOrDefault();
            return result;
        }

        /// <summary>Reads a PLC file; throws when it is missing or not XML.</summary>
        public static PLCData ReadAsPLCData(string path)
        {
            XElement root = XDocument.Load(path).Root;
            var infos = root.Elements("PLCInfo").Select(i => new PLCInfo
            {
                PLCName = (string)i.Attribute("PLCName"),
                PLCSeriesInfos = new BindableCollection<PLCSeriesInfo>(i.Elements("PLCSeriesInfo").Select(s => new PLCSeriesInfo
                {
                    PLCSeriesName = (string)s.Attribute("PLCSeriesName"),
                    PLCModes = new BindableCollection<PLCMode>(s.Elements("PLCMode").Select(m => new PLCMode
                    {
                        PLCModeName = (string)m.Attribute("PLCModeName"),
                        PLCModeValue = (string)m.Attribute("PLCModeValue")
                    }))
                }))
            }).ToList();
            return new PLCData
            {
                FunctionText = (string)root.Attribute("FunctionText"),
                ManagingProject = (string)root.Attribute("ManagingProject"),
                PLCInfo1 = infos.ElementAtOrDefault(0),
                PLCInfo2 = infos.ElementAtOrDefault(1),
                PLCInfo3 = infos.ElementAtOrDefault(2),
                PLCInfo4 = infos.ElementAtOrDefault(3),
                PLCInfo5 = infos.ElementAtOrDefault(4)
            };
        }
    }
}
