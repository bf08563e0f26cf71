/*
 * Wraps one GlobalVariable as a grid row. Name, description, type and items read straight from the
 * wrapped variable, and only Value can be written, directly into it, so edits in the grid change
 * the variable before any save.
 */
using System;
using System.ComponentModel;
using System.Windows;
using dorsaRio.Model;
using Form.Model;
using Stylet;

namespace Form.Page.VarManager
{
    /// <summary>DataGrid 行包装（继承 PropertyChangedBase 以支持 Stylet 双向绑定）</summary>
    public class VarRow : PropertyChangedBase
    {
        private readonly MainMenu.MainMenuViewModel _mainMenu;

        public VarRow(MainMenu.MainMenuViewModel mainMenu, GlobalVariable gv)
        {
            _mainMenu = mainMenu;
            Gv = gv;
        }

        public GlobalVariable Gv { get; }
        public string Name => Gv.Name;
        public string Description => Gv.Description;
        public string Type => Gv.Type;
        public BindableCollection<SaveControlItem> Items => Gv.Items;

        public string Value
        {
            get => Gv.Value;
            set
            {
                // Null becomes an empty string. The notification keeps the grid cell in step when
                // Value is set from code.
                Gv.Value = value ?? "";
                _mainMenu.FormProject.IsProjectDirty = true;
                NotifyOfPropertyChange(nameof(Value));
            }
        }
    }
}
