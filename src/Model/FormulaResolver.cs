/*
 * Plain data holders with no behaviour. PageSeqItem describes one page item before numbering.
 * PageSeqInfo holds an assigned start number and width. PageSeqPreviewRow is one displayable row,
 * and PageSeqConflictException carries only a message. PageSequenceCalculator holds two private
 * nested types, where each Lane keeps an ordered list of Agg entries under one Domain and optional
 * Zone; it turns sheets into page items, page items into the rows of the page-sequence preview,
 * and writes a confirmed preview's start numbers back to the sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Form.Model
{
    public sealed class PageSeqItem
    {
        public string Gnfp;
        public string Gcdh;
        public string Wzdh;
        public string PageGroup;
        public bool WillGenerate;
        /// <summary>
        /// Seq and Zone are nullable, so an item may carry neither value, while Width falls back to
        /// 0 when it is not set.
        /// </summary>
        public int? Seq;
        public int Width;
        public int? Zone;
    }
    /// <summary>分配后的页序信息：起始页号与工作区占用页数宽度。</summary>
    public sealed class PageSeqInfo
    {
        public int StartNo;
        public int Width;
    }
    /// <summary>
    /// 页序预览表中的一行。
    /// </summary>
    public sealed class PageSeqPreviewRow
    {
        /// <summary>
        /// These are auto-properties rather than fields because WPF data binding only binds to
        /// properties.
        /// </summary>
        public string Domain { get; set; }
        public int? Zone { get; set; }
        public int Seq { get; set; }
        public string GroupName { get; set; }
        public string Structure { get; set; }
        public int Pages { get; set; }
        public int Width { get; set; }
        public int StartNo { get; set; }
        public int EndNo { get; set; }
        public bool HasConflict { get; set; }
        /// <summary>冲突原因。</summary>
        public string ConflictNote { get; set; }
        public bool InScope { get; set; }
    }

    public sealed class PageSeqConflictException : System.Exception
    {
        public PageSeqConflictException(string message) : base(message)
        {
        }
    }

    public static class PageSequenceCalculator
    {
        private sealed class Agg
        {
            public string Key;
            public string Domain;
            public string Gnfp;
            public string Gcdh;
            public string Wzdh;
            public string Pg;
            public int Seq;
            public int Width;
            public int Pages;
            public int? Zone;
            public Agg() { }
        }
        private sealed class Lane
        {
            public string Domain;
            public int? Zone;
            /// <summary>
            /// The parameterless constructor leaves this list null, so it must be assigned before
            /// any Agg is added.
            /// </summary>
            public List<PageSequenceCalculator.Agg> Ordered;
            public Lane() { }
        }

        /// <summary>
        /// 图纸转页项：每张图纸的每一页一项，页序取 PageSeq、宽度取代宽 ReservedWidth、区域取 Zone。
        /// </summary>
        public static List<PageSeqItem> FromSheets(IEnumerable<Sheet> sheets, bool willGenerate)
        {
            var items = new List<PageSeqItem>();
            foreach (var s in sheets)
            {
                for (int i = 0; i < Math.Max(1, s.PageCount); i++)
                {
                    items.Add(new PageSeqItem
                    {
                        Gnfp = s.Gnfp, Gcdh = s.Gcdh, Wzdh = s.Wzdh, PageGroup = s.PageGroup,
                        WillGenerate = willGenerate, Width = s.ReservedWidth,
                        Seq = int.TryParse(s.PageSeq, out int seq) ? seq : null,
                        Zone = int.TryParse(s.Zone, out int zone) ? zone : null,
                    });
                }
            }
            return items;
        }

        /// <summary>
        /// 页序预览：同一工程代号 Gcdh（Domain）、区域、结构与页组的页合成一段，段按 Domain 与 Zone
        /// 分道，道内按页序排列（无页序的排最后）。保留段（不生成且有页序）占用自身页序起的宽度；
        /// 待分配段依次接在前一段之后，每道从 0 起（与图纸 PageSeq 同基）。待分配段与同道保留段页号重叠即标记冲突。
        /// </summary>
        public static List<PageSeqPreviewRow> Preview(IEnumerable<PageSeqItem> items)
        {
            var aggs = new List<Agg>();
            var inScope = new HashSet<Agg>();
            foreach (var it in items)
            {
                string domain = it.Gcdh ?? "";
                string key = string.Join("|", domain, it.Zone, it.Gnfp, it.Wzdh, it.PageGroup);
                var agg = aggs.Find(a => a.Key == key);
                if (agg == null)
                {
                    agg = new Agg { Key = key, Domain = domain, Gnfp = it.Gnfp, Gcdh = it.Gcdh, Wzdh = it.Wzdh, Pg = it.PageGroup, Zone = it.Zone, Seq = int.MaxValue };
                    aggs.Add(agg);
                }
                agg.Pages++;
                agg.Width = Math.Max(agg.Width, it.Width);
                if (it.Seq.HasValue) agg.Seq = Math.Min(agg.Seq, it.Seq.Value);
                if (it.WillGenerate) inScope.Add(agg);
            }

            var lanes = new List<Lane>();
            foreach (var agg in aggs)
            {
                var lane = lanes.Find(l => l.Domain == agg.Domain && l.Zone == agg.Zone);
                if (lane == null) lanes.Add(lane = new Lane { Domain = agg.Domain, Zone = agg.Zone, Ordered = new List<Agg>() });
                lane.Ordered.Add(agg);
            }

            var rows = new List<PageSeqPreviewRow>();
            foreach (var lane in lanes.OrderBy(l => l.Domain, StringComparer.Ordinal).ThenBy(l => l.Zone))
            {
                var laneRows = new List<PageSeqPreviewRow>();
                var reservedRows = new List<PageSeqPreviewRow>();
                int next = 0;
                // OrderBy is stable, so segments with the same page sequence keep their input order.
                foreach (var agg in lane.Ordered.OrderBy(a => a.Seq))
                {
                    bool reserved = !inScope.Contains(agg) && agg.Seq != int.MaxValue;
                    int span = Math.Max(1, Math.Max(agg.Width, agg.Pages));
                    int start = reserved ? agg.Seq : next;
                    var row = new PageSeqPreviewRow
                    {
                        Domain = agg.Domain, Zone = agg.Zone, Seq = agg.Seq == int.MaxValue ? 0 : agg.Seq,
                        GroupName = agg.Pg, Structure = string.Join("/", agg.Gnfp, agg.Gcdh, agg.Wzdh),
                        Pages = agg.Pages, Width = agg.Width, StartNo = start, EndNo = start + span - 1,
                        InScope = inScope.Contains(agg),
                    };
                    next = Math.Max(next, row.EndNo + 1);
                    laneRows.Add(row);
                    if (reserved) reservedRows.Add(row);
                }
                foreach (var row in laneRows.Where(r => r.InScope))
                {
                    var dup = reservedRows.FirstOrDefault(r => r.StartNo <= row.EndNo && row.StartNo <= r.EndNo);
                    if (dup == null) continue;
                    row.HasConflict = true;
                    row.ConflictNote = $"与保留段 {dup.GroupName} 的页序 {dup.StartNo}-{dup.EndNo} 重复";
                }
                rows.AddRange(laneRows.OrderBy(r => r.StartNo));
            }
            return rows;
        }

        /// <summary>
        /// 落段：每个待分配段从起始页号起，按页号 SheetNo 顺序给该段的图纸（功能符号、工程代号、位置代号、
        /// 区域与页组相同者）依次写入各自的页序，每张图纸占其页数。
        /// </summary>
        public static void Apply(IEnumerable<PageSeqPreviewRow> rows, IEnumerable<Sheet> sheets)
        {
            foreach (var row in rows.Where(r => r.InScope))
            {
                int seq = row.StartNo;
                foreach (var s in sheets.Where(s => (s.Gcdh ?? "") == row.Domain && s.PageGroup == row.GroupName
                    && string.Join("/", s.Gnfp, s.Gcdh, s.Wzdh) == row.Structure
                    && (int.TryParse(s.Zone, out int zone) ? zone : (int?)null) == row.Zone)
                    .OrderBy(s => int.TryParse(s.SheetNo, out int no) ? no : int.MaxValue))
                {
                    s.PageSeq = seq.ToString();
                    seq += Math.Max(1, s.PageCount);
                }
            }
        }
    }
}
