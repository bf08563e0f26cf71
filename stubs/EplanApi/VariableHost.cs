// Stand-in for the EPLAN host's internal variable-group API that the variable manager calls
// (MasterDataConfig.DataB: the AQV variable group and the AQP commands;
// Eplan.EplApi.Data.CommonContextMenu.NFun; EplanApi.bbm.PageFile.File2). A plain stand-in: it
// keeps the selected and activated group and the commands and opened objects it is given in memory.
using System.Collections.Generic;

namespace Eplan.EplApi.DataModel
{
    /// <summary>An object of the EPLAN data model.</summary>
    public interface IDataObject
    {
    }
}

namespace MasterDataConfig
{
    public static class DataB
    {
        /// <summary>A variable group (or variable) object of the host.</summary>
        public class AQV : Eplan.EplApi.DataModel.IDataObject
        {
            public string Name { get; set; }
            public bool IsCurrent { get; set; }
        }

        /// <summary>The group selected in the host; null when nothing is selected.</summary>
        public static AQV SelectedGroup { get; set; }

        public static AQV ReadSelectVarGroup() => SelectedGroup;

        /// <summary>The host's variable commands; each one run is kept in Commands.</summary>
        public static class AQP
        {
            public static AQV ActiveGroup { get; private set; }
            public static List<string> Commands { get; } = new List<string>();

            public static void ActivateVarGroupCommand(AQV group)
            {
                ActiveGroup = group;
                Commands.Add("Activate " + group?.Name);
            }

            public static void AddGroupOrVariableCommand(bool isVar) =>
                Commands.Add((isVar ? "AddVariable " : "AddGroup ") + ActiveGroup?.Name);

            public static void RemoveVariableOrOrGroupCommand(bool isVar) =>
                Commands.Add((isVar ? "RemoveVariable " : "RemoveGroup ") + ActiveGroup?.Name);
        }
    }
}

namespace Eplan.EplApi.Data.CommonContextMenu
{
    public static class NFun
    {
        private static readonly MasterDataConfig.DataB.AQV DefaultGroup = new MasterDataConfig.DataB.AQV { Name = "Default" };

        public static MasterDataConfig.DataB.AQV GetDefaultVarGroup() => DefaultGroup;

        public static class CommonContextMenuExtension
        {
            public static bool HasSelectedObjects() => MasterDataConfig.DataB.SelectedGroup != null;
        }
    }
}

namespace EplanApi.bbm.PageFile
{
    public static class File2
    {
        /// <summary>The objects last opened for editing.</summary>
        public static List<Eplan.EplApi.DataModel.IDataObject> Opened { get; } = new List<Eplan.EplApi.DataModel.IDataObject>();

        public static void OpenObjects(object owner, List<Eplan.EplApi.DataModel.IDataObject> objects, object options)
        {
            Opened.Clear();
            if (objects != null) Opened.AddRange(objects);
        }
    }
}
