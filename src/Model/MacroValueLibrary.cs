/*
 * Holds a version number, macro entries keyed by string, and a list of global variable
 * definitions.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Form.Model
{
    public class MacroValueLibrary
    {
        public int Version { get; set; }
        public Dictionary<string, MacroValueEntry> Macros { get; set; }
        [JsonProperty("GlobalVariableUi")]
        public List<GlobalVariableDef> GlobalVariables { get; set; }
    }
}
