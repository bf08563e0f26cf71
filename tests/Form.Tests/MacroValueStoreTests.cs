/*
 * Tests MacroValueStore, which keeps macro control values and global variable definitions in one
 * JSON file under a root folder. Load treats a missing file as empty and reports unreadable
 * content through its failed flag. Merge combines new entries with the file and refuses to
 * overwrite what it could not read. PruneOrphanGlobalVariables trims the definitions, and Refill
 * copies stored values back onto a macro's controls. Each test gets its own root folder, created
 * in the constructor and deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dorsaRio.Model;
using dorsaRio.Util;
using Form.Model;
using Newtonsoft.Json;
using Xunit;

namespace Form.Tests
{
    // The store writes its debug log under AppData.RootPath, kept in a temporary folder here.
    [Collection("AppData")]
    public class MacroValueStoreTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mvs-" + Guid.NewGuid().ToString("N"));

        public MacroValueStoreTests() => Directory.CreateDirectory(_root);

        public void Dispose() => Directory.Delete(_root, true);

        private string FilePath => MacroValueStore.PathOf(_root);

        /// <summary>
        /// Writes the given text as the store file and loads it, so a test can feed Load any
        /// content.
        /// </summary>
        private MacroValueLibrary LoadText(string json, out bool failed)
        {
            File.WriteAllText(FilePath, json);
            return MacroValueStore.Load(_root, out failed);
        }

        [Fact]
        public void Load_MissingFileIsAnEmptyLibrary_BrokenJsonFails_BrokenSectionEmptiesOnlyItself()
        {
            var lib = MacroValueStore.Load(_root, out bool failed);
            Assert.False(failed);
            Assert.Null(MacroValueStore.GetMacro(lib, "m"));

            LoadText("{ not json", out failed);
            Assert.True(failed);

            // Macros is a number instead of an object, so that section alone is emptied and failed
            // is set. The GlobalVariableUi section still loads its one variable.
            lib = LoadText("{\"Macros\": 5, \"GlobalVariableUi\": [{\"Name\": \"Len\"}]}", out failed);
            Assert.True(failed);
            Assert.Empty(lib.Macros);
            Assert.Equal("Len", Assert.Single(lib.GlobalVariables).Name);
        }

        // Fault: a Macros section that failed to parse left readFailed false, so Merge wrote the
        // file back without the stored macro snapshots.
        [Fact]
        public void Merge_RefusesToWriteOverAnUnreadableFileOrSection()
        {
            // The first text is not JSON at all; the second is JSON whose Macros section cannot be
            // read into the store's types. Both must stop Merge.
            foreach (string text in new[] { "[broken", "{\"Macros\": {\"m1\": {\"Controls\": [{\"SelectValue\": \"x\"}]}}}" })
            {
                File.WriteAllText(FilePath, text);

                Assert.Throws<InvalidOperationException>(() => MacroValueStore.Merge(_root, null,
                    new List<GlobalVariableDef> { new GlobalVariableDef { Name = "A" } }));
                Assert.Equal(text, File.ReadAllText(FilePath));
            }
        }

        [Fact]
        public void Merge_CreatesTheFolder_ReplacesMacrosByKeyAndVariablesIgnoringCase()
        {
            File.WriteAllText(FilePath,
                "{\"Macros\": {\"m1\": {\"MacroCountText\": \"old\"}, \"m2\": {}}," +
                " \"GlobalVariableUi\": [{\"Name\": \"Len\", \"Value\": \"1\"}, {\"Name\": \"Other\"}]}");

            // m1 is replaced by the new entry, and m2, absent from the input, stays. LEN replaces
            // Len because variable names match ignoring case, and the replacement ends up after
            // Other. The null definition is skipped.
            MacroValueStore.Merge(_root,
                new Dictionary<string, MacroValueEntry> { ["m1"] = new MacroValueEntry { MacroCountText = "new" } },
                new List<GlobalVariableDef> { new GlobalVariableDef { Name = "LEN", Value = "2" }, null });

            var saved = JsonConvert.DeserializeObject<MacroValueLibrary>(File.ReadAllText(FilePath));
            Assert.Equal("new", saved.Macros["m1"].MacroCountText);
            Assert.True(saved.Macros.ContainsKey("m2"));
            Assert.Equal(new[] { "Other", "LEN" }, saved.GlobalVariables.Select(v => v.Name));
            Assert.False(File.Exists(FilePath + ".tmp"));

            string fresh = Path.Combine(_root, "a", "b");
            // Merge is given a root two folders deep that does not exist yet, with a null variable
            // list, and the stored macro must still be readable afterwards.
            MacroValueStore.Merge(fresh, new Dictionary<string, MacroValueEntry> { ["m"] = new MacroValueEntry() }, null);
            Assert.True(MacroValueStore.Load(fresh).Macros.ContainsKey("m"));
        }

        // Fault: Merge writes MacroValueLibrary.GlobalVariables under the key "GlobalVariables",
        // while Load reads "GlobalVariableUi", so stored definitions are lost on the next Load.
        [Fact]
        public void Merge_VariableDefinitionsSurviveTheNextLoad()
        {
            MacroValueStore.Merge(_root, null, new List<GlobalVariableDef> { new GlobalVariableDef { Name = "Len" } });

            Assert.Equal("Len", Assert.Single(MacroValueStore.Load(_root).GlobalVariables).Name);
        }

        [Fact]
        public void PruneOrphanGlobalVariables_KeepsOnlyExactCurrentNames()
        {
            var lib = new MacroValueLibrary
            {
                GlobalVariables = new List<GlobalVariableDef>
                {
                    new GlobalVariableDef { Name = "Len" }, new GlobalVariableDef { Name = "len" },
                    new GlobalVariableDef { Name = "Gone" }, null
                }
            };

            // Matching is exact: Len stays, while len and Gone are removed. The null entries on
            // either side do not survive or break the call.
            MacroValueStore.PruneOrphanGlobalVariables(lib, new List<GlobalVariableDef> { new GlobalVariableDef { Name = "Len" }, null });

            Assert.Equal("Len", Assert.Single(lib.GlobalVariables).Name);
        }

        /// <summary>
        /// Every control starts with SelectTag "#stale", so a test can see whether Refill rewrote
        /// or cleared it. The items given become the control's current choices.
        /// </summary>
        private static SaveControl Control(string type, string name, params string[] items) => new SaveControl
        {
            ComponentType = type,
            Name = name,
            SelectTag = "#stale",
            Type = new SaveControlType { Items = items.ToList() }
        };

        /// <summary>
        /// Stores the given values as the saved controls of macro m.ema, the key Refill is later
        /// asked for.
        /// </summary>
        private void Store(params SaveControlValue[] values) => MacroValueStore.Merge(_root,
            new Dictionary<string, MacroValueEntry> { ["m.ema"] = new MacroValueEntry { Controls = values.ToList() } }, null);

        [Fact]
        public void Refill_Dropdowns()
        {
            Store(new SaveControlValue { Name = "bound", BoundGlobalVar = " Mode ", SelectValue = 3 },
                  new SaveControlValue { Name = "FREE", SelectValue = 1, Items = new List<string> { "x", "y" } },
                  new SaveControlValue { Name = "own", SelectValue = 0, Items = new List<string> { "x" } });
            var bound = Control(MarcoOperation.DropDownType, "bound", "a", "b");
            var free = Control(MarcoOperation.DropDownType, "free");
            var own = Control(MarcoOperation.DropDownType, "own", "p");

            // Stored values are found by Name ignoring case, so FREE fills free. The bound control
            // keeps its own items a, b and gets "#" plus the trimmed variable name; it selects
            // index 0 with text a, not the stored 3. The free control takes the stored items and
            // index 1 and gets an empty tag. The own control already has items and keeps p rather
            // than the stored x.
            MacroValueStore.Refill(_root, "m.ema", new List<SaveControl> { bound, free, own });

            Assert.Equal(new[] { "a", "b" }, bound.Type.Items);
            Assert.Equal("#Mode", bound.SelectTag);
            Assert.Equal("a", bound.TextValue);
            Assert.Equal(0, bound.SelectValue);
            Assert.Equal(new[] { "x", "y" }, free.Type.Items);
            Assert.Equal(1, free.SelectValue);
            Assert.Equal("", free.SelectTag);
            Assert.Equal(new[] { "p" }, own.Type.Items);
        }

        [Fact]
        public void Refill_CountControls()
        {
            Store(new SaveControlValue { Name = "bound", BoundGlobalVar = "Mode" },
                  new SaveControlValue { Name = "free", SelectValue = 4 });
            var bound = Control(MarcoOperation.CountType, "bound", "a");
            var free = Control(MarcoOperation.CountType, "free");

            // Count controls take the prefix % instead of #. The free one has its tag cleared and
            // reads 0 although 4 was stored.
            MacroValueStore.Refill(_root, "m.ema", new List<SaveControl> { bound, free });

            Assert.Equal("%Mode", bound.SelectTag);
            Assert.Equal("", free.SelectTag);
            Assert.Equal(0, free.SelectValue);
        }
    }
}
