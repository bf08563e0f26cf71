/*
 * Holds one row of the variable-reconciliation list: a variable reference with its source and
 * description, the action labels offered for it and the one chosen, whether it conflicts, and its
 * global definition.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Form.Model;

namespace Form.Page.ReconcileVariables;

public class ReconcileItem
{
    public const string ActionCreate = "创建";
    public const string ActionCancel = "取消引用";
    public const string ActionSame = "同一变量";
    public const string ActionDiff = "不同变量(新建)";

    public string Name { get; set; }
    public string Source { get; set; }
    public string Description { get; set; }
    public List<string> Actions { get; set; }
    public string SelectedAction { get; set; }
    public bool IsConflict { get; set; }
    public GlobalVariableDef Def { get; set; }
}
