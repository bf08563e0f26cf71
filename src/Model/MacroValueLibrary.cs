/*
 * Holds a version number, macro entries keyed by string, and a list of global variable
 * definitions.
 */
using System;
using System.Collections.Generic;

namespace Form.Model
{
    public class MacroValueLibrary
    {
        public int Version { get; set; }
        public Dictionary<string, MacroValueEntry> Macros { get; set; }
        public List<GlobalVariableDef> GlobalVariables { get; set; }
    }
}
