/*
 * Plain settings holders for an I/O sheet. IOSheet carries the page identity, the source and
 * destination signal settings, and an ordered list of IOMacroInfo entries that each name one macro
 * path. IOTerminalList groups PLCTerminal lists for one module under two levels of string keys.
 * None of the classes has behaviour: every value is read and written through public
 * auto-properties, so the code that fills them decides which values are set.
 */
using Eplan.EplApi.DataModel;
using System.Collections.Generic;
using Form.Model;

namespace dorsaRio.Model
{
    /// <summary>
    /// 继电器列表页结构
    /// </summary>
    public class IOSheet
    {
        private List<Page> pages;

        /// <summary>
        /// 页名称
        /// </summary>
        public string SheetName { get; set; }
        /// <summary>
        /// 页号
        /// </summary>
        public string SheetNo { get; set; }
        /// <summary>
        /// 功能分配
        /// </summary>
        public string GroupFunctionCode { get; set; }
        /// <summary>
        /// 馈电单号
        /// </summary>
        public string CableDeviceCode { get; set; }
        /// <summary>
        /// 外租单号
        /// </summary>
        public string LocationCode { get; set; }
        /// <summary>
        /// 机柜布局类型
        /// </summary>
        public int PageType { get; set; }
        /// <summary>
        /// 组态类型
        /// </summary>
        public string DrawingType {  get; set; }

        /// <summary>
        /// 息来源是否IO原理图
        /// </summary>
        public bool SourIsIOmodule { get; set; } = false;
        /// <summary>
        /// 息来源读取关键字
        /// </summary>
        public string SourReadIORand {  get; set; }
        /// <summary>
        /// 息来源IO标记
        /// </summary>
        public string SourIOMark { get; set; }
        /// <summary>
        /// 信号来源入模块数
        /// </summary>
        public int SourInMoudleNum { get; set; }
        /// <summary>
        /// 信号来源出模块数
        /// </summary>
        public int SourOutMoudleNum { get; set; }
        /// <summary>
        /// 信号发送是否IO原理图
        /// </summary>
        public bool DstIsIOmodule { get; set; }
        /// <summary>
        /// 信号发送读取关键字
        /// </summary>
        public string DstReadIORand { get; set; }

        public string DstIOMark { get; set; }
        public string DstInPoint { get; set; }
        public string DstOutPoint { get; set; }

        /// <summary>
        /// These counts are ints, unlike the string point fields above, so an unset count reads as
        /// 0 rather than null.
        /// </summary>
        public int DstInPointNum { get; set; }
        public int DstOutPointNum { get; set; }

        /// <summary>
        /// 宏列表
        /// </summary>
        public List<IOMacroInfo> IOMacroInfos { get; set; } = new List<IOMacroInfo>();
    }

    /// <summary>
    /// 连接表结构
    /// </summary>
    public class IOMacroInfo
    {
        /// <summary>
        /// Each entry holds only a path string, and its position in IOMacroInfos is the only
        /// ordering the list keeps.
        /// </summary>
        public string MacroPath { get; set; }
    }

    /// <summary>
    /// 端子排表格
    /// </summary>
    public class IOTerminalList
    {
        /// <summary>
        /// 模块类型
        /// </summary>
        public string ModuleAllocationType { get; set; }
        public string ModuleDeviceNo { get; set;}
        /// <summary>
        /// Two string keys lead to one PLCTerminal list, as in TerminalList[a][b]. The property
        /// starts null, so it must be assigned before any lookup or insert.
        /// </summary>
        public Dictionary<string, Dictionary<string,List<PLCTerminal>>> TerminalList { get; set; }
    }
}
