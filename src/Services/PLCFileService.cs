/*
 * PLC files of an EPLAN project: finding one by name, reading it and marking the chosen model. A
 * PLC file is XML: <PLCData FunctionText="macro path" ManagingProject="x.elk"> with up to five
 * <PLCInfo PLCName>, each holding <PLCSeriesInfo PLCSeriesName> with <PLCMode PLCModeName
 * PLCModeValue> entries; PlcFlag="1" marks the chosen entries.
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

        /// <summary>
        /// Marks the chosen model in the PLC file: PlcFlag "1" on it, its series and its PLC
        /// family, "0" on every other entry, so the next read preselects them (IsSelect).
        /// </summary>
        public static void SaveSelection(string path, PLCMode mode)
        {
            XDocument doc = XDocument.Load(path);
            bool chosen(XElement m) => (string)m.Attribute("PLCModeName") == mode.PLCModeName && (string)m.Attribute("PLCModeValue") == mode.PLCModeValue;
            foreach (XElement element in doc.Root.Descendants().Where(x => x.Name == "PLCInfo" || x.Name == "PLCSeriesInfo" || x.Name == "PLCMode").ToList())
                element.SetAttributeValue("PlcFlag", element.DescendantsAndSelf("PLCMode").Any(chosen) ? "1" : "0");
            doc.Save(path);
        }

        /// <summary>Reads a PLC file; throws when it is missing or not XML.</summary>
        public static PLCData ReadAsPLCData(string path)
        {
            XElement root = XDocument.Load(path).Root;
            var infos = root.Elements("PLCInfo").Select(i => new PLCInfo
            {
                PLCName = (string)i.Attribute("PLCName"),
                IsSelect = (string)i.Attribute("PlcFlag") == "1",
                PLCSeriesInfos = new BindableCollection<PLCSeriesInfo>(i.Elements("PLCSeriesInfo").Select(s => new PLCSeriesInfo
                {
                    PLCSeriesName = (string)s.Attribute("PLCSeriesName"),
                    IsSelect = (string)s.Attribute("PlcFlag") == "1",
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
