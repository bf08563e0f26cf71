/*
 * Keeps the variable ranges of the device tables and the item settings of each range in one .xml
 * file under the per-user data folder:
 *   <Devices><Device Id="ShebeiBiaoshi" Label="...">
 *     <VarRange Id="NowId" Er="..." Row="..." Name="..." No="..."/>
 *     <CopyItem Er="...">item settings as JSON</CopyItem>
 *   </Device></Devices>
 * A range is found by its NowId; one without is stored as a new row. A table's label is its Label,
 * else its device's Id.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Stylet;

namespace Form.Model
{
    public static class XmlHelper
    {
        private static readonly object Sync = new object();

        public static string FilePath => Path.Combine(Infrastructure.AppData.RootPath, "VarRanges.xml");

        /// <summary>
        /// Writes the range: updates the stored one of its NowId, or adds it with a new NowId, which
        /// is set on the range passed in.
        /// </summary>
        public static void saveVarRanges(VarRange range)
        {
            lock (Sync)
            {
                XDocument doc = Load();
                XElement node = doc.Root.Descendants("VarRange").FirstOrDefault(x => (int)x.Attribute("Id") == range.NowId);
                if (node == null)
                {
                    range.NowId = doc.Root.Descendants("VarRange").Select(x => (int)x.Attribute("Id")).DefaultIfEmpty(0).Max() + 1;
                    node = new XElement("VarRange", new XAttribute("Id", range.NowId));
                    Device(doc, range.ShebeiBiaoshi).Add(node);
                }
                node.SetAttributeValue("Er", range.Er ?? "");
                node.SetAttributeValue("Row", range.Row);
                node.SetAttributeValue("Name", range.Name ?? "");
                node.SetAttributeValue("No", range.No ?? "");
                Save(doc);
            }
        }

        /// <summary>
        /// One tab per device of the project (the component names of the modulars on its sheets),
        /// with its stored ranges in row order; none without a project.
        /// </summary>
        public static BindableCollection<VarTabItem> loadVarTabItems(FormProject project)
        {
            lock (Sync)
            {
                XElement root = Load().Root;
                var devices = (project?.Sheets ?? Enumerable.Empty<Sheet>()).SelectMany(s => s.Columns).SelectMany(c => c.Modulars)
                    .Select(m => m.ToModularAttribute().ComponentName).Where(x => !string.IsNullOrEmpty(x)).Distinct();
                return new BindableCollection<VarTabItem>(devices.Select(id => root.Elements("Device").FirstOrDefault(d => (string)d.Attribute("Id") == id)
                    ?? new XElement("Device", new XAttribute("Id", id))).Select(d => new VarTabItem
                {
                    ShebeiBiaoshi = (string)d.Attribute("Id"),
                    DevTabIdStr = (string)d.Attribute("Label") ?? (string)d.Attribute("Id"),
                    Catalog = (string)d.Attribute("Label") is string label && label.Length > 0 ? label : (string)d.Attribute("Id"),
                    VarRanges = new BindableCollection<VarRange>(d.Elements("VarRange").Select(x => new VarRange
                    {
                        NowId = (int)x.Attribute("Id"),
                        ShebeiBiaoshi = (string)d.Attribute("Id"),
                        Er = (string)x.Attribute("Er"),
                        Row = (int?)x.Attribute("Row") ?? 0,
                        Name = (string)x.Attribute("Name"),
                        No = (string)x.Attribute("No")
                    }).OrderBy(x => x.Row))
                }));
            }
        }

        /// <summary>Deletes the range and numbers the rest of its table 1..n in row order.</summary>
        public static void deleteVarRangeById(int nowId)
        {
            lock (Sync)
            {
                XDocument doc = Load();
                XElement device = doc.Root.Descendants("VarRange").FirstOrDefault(x => (int)x.Attribute("Id") == nowId)?.Parent;
                doc.Root.Descendants("VarRange").Where(x => (int)x.Attribute("Id") == nowId).Remove();
                int row = 1;
                foreach (XElement e in (device?.Elements("VarRange") ?? Enumerable.Empty<XElement>()).OrderBy(x => (int?)x.Attribute("Row") ?? 0)) e.SetAttributeValue("Row", row++);
                Save(doc);
            }
        }

        /// <summary>
        /// The label of the device's variable table, its device's Id when none is stored.
        /// </summary>
        public static string loadDevVariableTableLabel(string shebeiBiaoshi)
        {
            lock (Sync)
            {
                return (string)Load().Root.Elements("Device")
                    .FirstOrDefault(x => (string)x.Attribute("Id") == shebeiBiaoshi)?.Attribute("Label") ?? shebeiBiaoshi;
            }
        }

        /// <summary>
        /// The item settings stored for a range, in the order they were saved.
        /// </summary>
        public static List<CopyItem> loadCopyItemsS(string shebeiBiaoshi, string er)
        {
            lock (Sync)
            {
                XElement device = Load().Root.Elements("Device").FirstOrDefault(x => (string)x.Attribute("Id") == shebeiBiaoshi);
                if (device == null) return new List<CopyItem>();
                return device.Elements("CopyItem").Where(x => (string)x.Attribute("Er") == er)
                    .Select(x => JsonConvert.DeserializeObject<CopyItem>(x.Value)).ToList();
            }
        }

        /// <summary>Adds the item setting to the range's, unless an equal one is stored there.</summary>
        public static void saveCopyItem(CopyItem item, string shebeiBiaoshi, string er)
        {
            lock (Sync)
            {
                XDocument doc = Load();
                XElement device = Device(doc, shebeiBiaoshi);
                string json = JsonConvert.SerializeObject(item);
                if (device.Elements("CopyItem").Any(x => (string)x.Attribute("Er") == (er ?? "") && x.Value == json)) return;
                device.Add(new XElement("CopyItem", new XAttribute("Er", er ?? ""), json));
                Save(doc);
            }
        }

        /// <summary>Replaces the item settings stored for a range with items, in their order.</summary>
        public static void saveCopyItems(IEnumerable<CopyItem> items, string shebeiBiaoshi, string er)
        {
            lock (Sync)
            {
                XDocument doc = Load();
                XElement device = Device(doc, shebeiBiaoshi);
                device.Elements("CopyItem").Where(x => (string)x.Attribute("Er") == (er ?? "")).Remove();
                foreach (CopyItem item in items) device.Add(new XElement("CopyItem", new XAttribute("Er", er ?? ""), JsonConvert.SerializeObject(item)));
                Save(doc);
            }
        }

        private static XElement Device(XDocument doc, string shebeiBiaoshi)
        {
            XElement device = doc.Root.Elements("Device").FirstOrDefault(x => (string)x.Attribute("Id") == shebeiBiaoshi);
            if (device == null)
            {
                device = new XElement("Device", new XAttribute("Id", shebeiBiaoshi ?? ""));
                doc.Root.Add(device);
            }
            return device;
        }

        private static XDocument Load()
        {
            return File.Exists(FilePath) ? XDocument.Load(FilePath) : new XDocument(new XElement("Devices"));
        }

        private static void Save(XDocument doc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            doc.Save(FilePath);
        }
    }
}
