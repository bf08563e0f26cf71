/*
 * A modular placed on a sheet: its attributes (component, parts, description, PLC number) and the
 * PLC macros it holds, which may hold further PLCs. A sheet column groups modulars.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace dorsaRio.Model
{
    public class Modular
    {
        public class Column
        {
            public bool Enabled { get; set; } = true;
            public List<Modular> Modulars { get; set; } = new List<Modular>();
        }

        public class Attribute
        {
            public string ComponentName { get; set; }
            public string PartsName { get; set; }
            public string Description { get; set; }
            public string PLCNumber { get; set; }
        }

        public class PLC
        {
            /// <summary>The macro file the PLC is drawn from.</summary>
            public MacroModel FilePath { get; set; }
            public List<PLC> Children { get; set; } = new List<PLC>();

            public PLC ToPLCAttribute() => this;
        }

        public Attribute Attributes { get; set; } = new Attribute();
        public List<PLC> PLCs { get; set; } = new List<PLC>();

        public string PLCNumber => Attributes?.PLCNumber;

        public Modular() { }

        public Modular(ImportData data)
        {
            Attributes = new Attribute
            {
                ComponentName = data.ComponentName,
                PartsName = data.PartsName,
                Description = data.Desc
            };
        }

        public Attribute ToModularAttribute() => Attributes;

        /// <summary>Every PLC of this modular, parents before their children.</summary>
        public IEnumerable<PLC> FindPLCsRecursive()
        {
            var stack = new Stack<PLC>(Enumerable.Reverse(PLCs ?? new List<PLC>()));
            while (stack.Count > 0)
            {
                PLC plc = stack.Pop();
                yield return plc;
                foreach (PLC child in Enumerable.Reverse(plc.Children ?? new List<PLC>())) stack.Push(child);
            }
        }

        public void EachPLCs(Action<PLC> action)
        {
            foreach (PLC plc in FindPLCsRecursive()) action(plc);
        }
    }
}
