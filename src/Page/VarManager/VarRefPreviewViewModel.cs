/*
 * Holds the reference preview for one variable: a title plus one numbered line per reference,
 * giving page, structure text, object and method. PreviewRefs builds it with the variable's
 * details and registers it as a container singleton. Close unregisters it, so the next preview
 * creates a fresh instance.
 */
using System.Collections.Generic;
using System.Windows;
using Eplan.EplApi.DataModel;
using StyletIoC;
using Form.Model;
using Stylet;

namespace Form.Page.VarManager
{
    /// <summary>
    /// 变量引用预览（绑定到 VarRefPreviewView）
    /// 每行代表一处引用
    /// </summary>
    public class VarRefPreviewViewModel : Screen
    {
        public string TitleText { get; private set; }
        public string EmptyText { get; private set; }

        public BindableCollection<RefLine> Lines { get; } = new BindableCollection<RefLine>();

        public VarRefPreviewViewModel(string varName, List<VarStructureGrouper.VarRefDetail> refs)
        {
            // When the name equals the unused key, the passed references are ignored and an empty
            // preview is shown with the "未定义" title.
            if (!string.IsNullOrEmpty(varName) && varName == StructNode.KeyUnused)
                Update(StructNode.KeyUnused, null);
            else
                Update(varName, refs);
        }

        /// <summary>刷新标题与明细</summary>
        public void Update(string varName, List<VarStructureGrouper.VarRefDetail> refs)
        {
            TitleText = varName == StructNode.KeyUnused ? "引用预览 - 未定义" : $"引用预览 - {varName}";
            Lines.Clear();
            // A null list is shown as having no references.
            var list = refs ?? new List<VarStructureGrouper.VarRefDetail>();
            for (int i = 0; i < list.Count; i++)
            {
                var detail = list[i];
                Lines.Add(new RefLine
                {
                    No = i + 1,
                    Page = detail.Sheet?.SheetNo ?? "",
                    Struct = StructText(detail.Sheet),
                    Who = detail.ControlName ?? "",
                    How = detail.Kind.ToString(),
                });
            }
            // Shown over the empty grid only when no lines were added.
            EmptyText = Lines.Count == 0 ? "无引用" : "";
        }

        /// <summary>在自己的窗口中显示预览。</summary>
        public void Preview()
        {
            var view = new VarRefPreviewView { DataContext = this };
            View = view;
            MainWindow.Page_VarPreview = new MainWindow.PageWindow { Window = view };
            view.Closed += (s, e) => MainWindow.Page_VarPreview = null;
            view.Show();
        }

        public void ActivateWindow()
        {
            MainWindow.Page_VarPreview?.Window.Show();
            if (MainWindow.Page_VarPreview != null) MainWindow.Page_VarPreview.Window.Topmost = true;
            MainWindow.Page_VarPreview?.Window.Activate();

        }

        /// <summary>
        /// 明细行 DTO
        /// </summary>
        public sealed class RefLine
        {
            public int No { get; set; }
            public string Page { get; set; }
            public string Struct { get; set; }
            public string Who { get; set; }
            public string How { get; set; }
        }

        public void Close()
        {
            // Unregistering first means PreviewRefs will not find this closed instance.
            StyletIoC.ProjectContainer.Current.Unregister<VarRefPreviewViewModel>();
            ActivateWindow();
            this.RequestClose(null);
        }
        #region 工具
        /// <summary>结构列：取 Sheet.DesignationExtended，为空时取 CrossReferenceExtended</summary>
        private static string StructText(Sheet sheet)
        {
            // Null sheet gives an empty column; an empty DesignationExtended falls back to
            // CrossReferenceExtended, or empty if that is null too.
            if (sheet == null) return "";
            var designation = sheet.DesignationExtended;
            if (string.IsNullOrEmpty(designation)) return sheet.CrossReferenceExtended ?? string.Empty;
            return designation;
        }
        #endregion
    }
}
