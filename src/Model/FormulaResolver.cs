/*
 * Plain data holders with no behaviour. PageSeqItem describes one page item before numbering.
 * PageSeqInfo holds an assigned start number and width. PageSeqPreviewRow is one displayable row,
 * and PageSeqConflictException carries only a message. PageSequenceCalculator holds two private
 * nested types, where each Lane keeps an ordered list of Agg entries under one Domain and optional
 * Zone.
 */
using System;
using System.Collections.Generic;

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
    }
}
