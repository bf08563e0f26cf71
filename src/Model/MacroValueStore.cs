/*
 * Keeps the values of macro form controls and the global variable definitions in one JSON file
 * under the library root, apart from the macro files themselves. Load parses that file into a
 * MacroValueLibrary and reads the Macros and GlobalVariableUi sections separately, so a bad
 * section empties only itself. Merge reloads from disk, folds in changed macro snapshots by key
 * and variable definitions by name, then writes through a temporary file. Refill reloads the file
 * on every call, finds the snapshot for one macro path and pushes each stored control value into a
 * freshly built SaveControl through ApplyStoredValue. PruneOrphanGlobalVariables changes only the
 * library object passed to it and does not touch the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dorsaRio.Model;
using dorsaRio.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Form.Model
{
    // ---- macro 控件运行侧值的独立存储（不进 EPLAN 宏文件） ----
    //
    // 这些值只属于项目，不写入每个宏文件，宏文件保持纯净。
    //
    // 形态：单个 _macro_values.json，原子写（tmp + File.Replace）防崩；坏文件容错为空库并报 readFailed。
    //
    // 键：相对库根的宏路径。
    public class MacroValueEntry
    {
        /// <summary>
        /// Left out of the JSON when null, so entries without count text carry no such key.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string MacroCountText { get; set; }

        /// <summary>
        /// Starts as an empty list, but a JSON null in the file replaces this default, which is why
        /// Refill reads it with null-conditional access.
        /// </summary>
        public List<SaveControlValue> Controls { get; set; } = new List<SaveControlValue>();
    }

    // 单控件快照（Text / Dropdown / Count）。
    public class SaveControlValue
    {
        public string Type { get; set; }   // "XLabel" | "XDropDown" | "XCount"
        public string Name { get; set; }   // Eplan 控件名
        // Text
        public string TextPlaceHolderName { get; set; }
        public string TextValue { get; set; }
        // Dropdown
        public int SelectValue { get; set; }
        public string SelectText { get; set; }
        // 绑定状态：
        public string BoundGlobalVar { get; set; }           // null 表示未绑定
        /// <summary>
        /// Copied into an unbound dropdown or count control only when that control has no items of
        /// its own.
        /// </summary>
        public List<string> Items { get; set; }              // 顺序清单
    }

    /// <summary>
    /// One element of the GlobalVariableUi array; Merge matches definitions by Name ignoring case,
    /// while PruneOrphanGlobalVariables matches them by exact Name.
    /// </summary>
    public class GlobalVariableDef
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public List<string> Items { get; set; }
        public int SelectValue { get; set; }
    }

    public static class MacroValueStore
    {
        public const string FileName = "_macro_values.json";

        // ---------------- 路径解析 ----------------

        public static string PathOf(string libraryRoot)
        {
            // A null libraryRoot makes Path.Combine throw, and because Load calls this outside its
            // try block, that exception reaches the caller.
            return Path.Combine(libraryRoot, FileName);
        }

        // ---------------- 加载 / 保存 ----------------

        // 返回解析自 _macro_values.json 的库。坏文件容错为空库，
        // 调用方眼中永远可用。若需区分"文件坏了"与"文件不存在"，用另一重载读 readFailed。
        public static MacroValueLibrary Load(string libraryRoot) => Load(libraryRoot, out _);

        /// <summary>
        /// readFailed becomes true when the file cannot be read or parsed, or when one of its
        /// sections cannot; a missing file leaves it false.
        /// </summary>
        public static MacroValueLibrary Load(string libraryRoot, out bool readFailed)
        {
            readFailed = false;
            string path = PathOf(libraryRoot);
            // A missing file is treated as an empty store, so the first run needs no file.
            if (!File.Exists(path))
            {
                return new MacroValueLibrary();
            }

            try
            {
                string json = File.ReadAllText(path);
                // Throws on invalid JSON or on a root that is not an object, such as an array, and
                // the outer catch then returns an empty library.
                JObject root = JObject.Parse(json);
                var lib = new MacroValueLibrary();

                // 宏侧（Macros）与变量侧（GlobalVariableUi）各自独立反序列化，
                // 单侧失败只影响该侧，另一侧照常生效。
                if (root.TryGetValue("Macros", out JToken mt))
                {
                    try
                    {
                        // ToObject returns null for a JSON null, hence the fallback to an empty
                        // dictionary.
                        lib.Macros = mt.ToObject<Dictionary<string, MacroValueEntry>>()
                                     ?? new Dictionary<string, MacroValueEntry>();
                    }
                    catch (Exception ex)
                    {
                        // The section is empty here but still on disk, so Merge must not write
                        // over it.
                        readFailed = true;
                        lib.Macros = new Dictionary<string, MacroValueEntry>();
                        MarcoOperation.AppendDebugLog($"MacroValueStore.Load：Macros 解析失败 '{path}' - {ex.Message}");
                    }
                }
                else
                {
                    lib.Macros = new Dictionary<string, MacroValueEntry>();
                }

                if (root.TryGetValue("GlobalVariableUi", out JToken gt))
                {
                    try
                    {
                        lib.GlobalVariables = gt.ToObject<List<GlobalVariableDef>>()
                                              ?? new List<GlobalVariableDef>();
                    }
                    catch (Exception ex)
                    {
                        readFailed = true;
                        lib.GlobalVariables = new List<GlobalVariableDef>();
                        MarcoOperation.AppendDebugLog($"MacroValueStore.Load：GlobalVariableUi 解析失败 '{path}' - {ex.Message}");
                    }
                }
                else
                {
                    lib.GlobalVariables = new List<GlobalVariableDef>();
                }

                return lib;
            }
            catch (Exception ex)
            {
                // This flag is what Merge checks before it will write anything.
                readFailed = true;
                MarcoOperation.AppendDebugLog($"MacroValueStore.Load 文件读取失败 '{path}' - {ex.Message}");
                return new MacroValueLibrary();
            }
        }

        // 原子写：tmp + File.Replace。
        // changedMacros：值发生变化、需要刷新快照的宏，按键并入已有库。
        // vars：变量定义，按名称覆盖已有同名定义。
        // 读取失败时抛异常，避免覆盖损坏的文件。
        public static void Merge(string libraryRoot, Dictionary<string, MacroValueEntry> changedMacros,
                                 List<GlobalVariableDef> vars)
        {
            // Works from what is on disk now, not from any library the caller may already hold.
            MacroValueLibrary lib = Load(libraryRoot, out bool readFailed);
            if (readFailed)
            {
                // Throws before any write, so a file that cannot be read stays on disk unchanged.
                throw new InvalidOperationException(
                    $"macro 值库文件读取失败：'{PathOf(libraryRoot)}'。" +
                    "为防止在文件损坏时误报刷新不一致，本轮刷新中止。请检查文件或清理后重跑。");
            }

            if (lib.Macros == null)
            {
                lib.Macros = new Dictionary<string, MacroValueEntry>();
            }
            if (changedMacros != null)
            {
                foreach (KeyValuePair<string, MacroValueEntry> kv in changedMacros)
                {
                    // Replaces the whole entry under that key; the controls of an old snapshot are
                    // not merged one by one with the new ones.
                    lib.Macros[kv.Key] = kv.Value;
                }
            }

            if (lib.GlobalVariables == null)
            {
                lib.GlobalVariables = new List<GlobalVariableDef>();
            }
            if (vars != null)
            {
                foreach (GlobalVariableDef v in vars)
                {
                    // Null definitions are skipped and never written.
                    if (v == null)
                    {
                        continue;
                    }
                    // Removes every stored definition whose name matches ignoring case, then
                    // appends the new one; for example, a stored "Len" with an incoming "LEN"
                    // leaves only "LEN", at the end of the list, and if two incoming definitions
                    // share a name, the later one wins.
                    lib.GlobalVariables.RemoveAll(x =>
                        x != null && string.Equals(x.Name, v.Name, StringComparison.OrdinalIgnoreCase));
                    lib.GlobalVariables.Add(v);
                }
            }

            string path = PathOf(libraryRoot);
            try
            {
                // Creates the library root on first save so the temporary file has a place to go.
                if (!Directory.Exists(libraryRoot))
                {
                    Directory.CreateDirectory(libraryRoot);
                }

                // A .tmp file left by an earlier run is simply overwritten by WriteAllText.
                string tmp = path + ".tmp";
                // Load reads the keys Macros and GlobalVariableUi, so the serialised names of
                // MacroValueLibrary must match them for a round trip.
                string json = JsonConvert.SerializeObject(lib, Formatting.Indented);
                File.WriteAllText(tmp, json);

                if (File.Exists(path))
                {
                    // File.Replace needs an existing destination, which is why a first save goes
                    // through File.Move instead; a null backup name keeps no backup copy.
                    File.Replace(tmp, path, null);
                }
                else
                {
                    // File.Move throws if the destination exists, so this branch serves only the
                    // case where no file exists yet.
                    File.Move(tmp, path);
                }
            }
            catch (Exception ex)
            {
                // 保存失败不中断主流程（值库损失但宏文件已写好）
                MarcoOperation.AppendDebugLog($"MacroValueStore.Merge 保存失败 '{path}' - {ex.Message}");
            }
        }

        // ---------------- 存档前孤儿裁剪 ----------------

        // 名称不在当前定义表中的变量定义从库中删掉，防过期值残留。
        public static void PruneOrphanGlobalVariables(MacroValueLibrary lib,
            List<GlobalVariableDef> currentVars)
        {
            // The default string comparer is used, so names are kept only on an exact,
            // case-sensitive match, and blank names are never added.
            var keep = new HashSet<string>();
            if (currentVars != null)
            {
                foreach (GlobalVariableDef def in currentVars)
                {
                    if (def != null && !string.IsNullOrWhiteSpace(def.Name))
                    {
                        keep.Add(def.Name);
                    }
                }
            }

            // Null stored entries map to the empty string, which is never in keep, so they are
            // removed; a null currentVars leaves keep empty and removes every definition.
            lib.GlobalVariables?.RemoveAll(v => !keep.Contains(v?.Name ?? string.Empty));
        }

        // ---------------- 快照与 Refill ----------------

        // 按宏文件相对路径取快照；没有时返回 null
        public static MacroValueEntry GetMacro(MacroValueLibrary lib, string macroFilePath)
        {
            // The key must match the relative macro path exactly, because the deserialised
            // dictionary uses the default comparer.
            if (lib.Macros == null
                || string.IsNullOrWhiteSpace(macroFilePath)
                || !lib.Macros.TryGetValue(macroFilePath, out MacroValueEntry entry))
            {
                return null;
            }

            return entry;
        }

        // 将快照灌入本轮刚构造的控件
        public static void Refill(string libraryRoot, string macroFilePath, IList<SaveControl> controls)
        {
            // Returns before any file access when there is nothing to fill or no path to look up.
            if (controls == null || controls.Count == 0
                || string.IsNullOrWhiteSpace(macroFilePath))
            {
                return;
            }

            // This overload drops readFailed, so a file that cannot be read behaves as if no
            // snapshots were stored.
            var lib = Load(libraryRoot);
            MacroValueEntry entry = GetMacro(lib, macroFilePath);

            foreach (SaveControl sc in controls)
            {
                // Matches by control name ignoring case and takes the first hit; with no entry or
                // no match, sv is null and ApplyStoredValue leaves the control as built.
                SaveControlValue sv = entry?.Controls?.Find(v =>
                    string.Equals(v.Name, sc.Name, StringComparison.OrdinalIgnoreCase));

                ApplyStoredValue(sc, sv);
            }
        }

        // 把 SaveControlValue 写入 SaveControl。
        private static void ApplyStoredValue(SaveControl sc, SaveControlValue stored)
        {
            // XDropDown / XCount 的绑定态决定源数据视图
            if (stored != null)
            {
                // A non-blank bindVar marks the snapshot as bound to a global variable; only
                // dropdown and count controls are changed below.
                string bindVar = GlobalVarRegistry.DefinitionNameOf(stored);
                bool isBoundSnapshot = !string.IsNullOrWhiteSpace(bindVar);

                // Both bound and unbound paths start from an empty tag, so a tag left on the
                // control by an earlier macro is not carried over.
                if (sc.ComponentType == MarcoOperation.DropDownType
                    || sc.ComponentType == MarcoOperation.CountType)
                {
                    // Tag 清零：同名的 # / % 不跨宏穿透
                    sc.SelectTag = string.Empty;
                    if (isBoundSnapshot)
                    {
                        // 绑定态：源数据视图 = 变量定义的 Items 清单
                        GlobalVariableDef def = MarcoControl.BuildDefModel(bindVar, sc.Type?.Items);
                        // If the definition has no items, the control keeps its own list and its
                        // tag stays empty, so a bound dropdown then takes the unbound branch below
                        // and receives the stored SelectValue.
                        if (def != null && def.Items != null && def.Items.Count > 0)
                        {
                            sc.Type.Items = new List<string>(def.Items);
                            sc.SelectTag = MarcoOperation.BuildLKVBindingTag(bindVar);
                            // The shown text becomes the first item of the definition's list.
                            sc.TextValue = def.Items.FirstOrDefault();
                        }
                    }
                    else
                    {
                        // 未绑定态：控件自身没有清单时用快照的清单
                        if ((sc.Type.Items == null || sc.Type.Items.Count == 0)
                            && stored?.Items?.Count > 0)
                        {
                            sc.Type.Items = new List<string>(stored.Items);
                        }
                    }
                }

                // An empty tag here means an unbound dropdown, or a bound one whose definition had
                // no items; a dropdown with a binding tag skips the absolute write.
                if (sc.ComponentType == MarcoOperation.DropDownType
                    && string.IsNullOrWhiteSpace(sc.SelectTag))
                {
                    // 未绑定 XDropDown：清掉 # / % 写绝对值 SelectValue
                    sc.SelectTag = string.Empty;
                    // A negative stored index leaves the control's own SelectValue in place.
                    if (stored.SelectValue >= 0)
                    {
                        sc.SelectValue = stored.SelectValue;
                    }
                }
                else if (sc.ComponentType == MarcoOperation.CountType)
                {
                    // XCount：仅 # 路径清零，% 路径保留
                    if (sc.SelectTag != null && sc.SelectTag.StartsWith("#", StringComparison.Ordinal))
                    {
                        // Only a tag that starts with "#" is cleared; any other tag is kept.
                        sc.SelectTag = string.Empty;
                    }
                    // 绑定 XCount：以绑定 Tag 为准，不写 SelectValue
                    if (isBoundSnapshot)
                    {
                        // This replaces whatever tag the earlier steps left, so a bound count
                        // always ends with the index-binding tag, even when its definition had no
                        // items.
                        sc.SelectTag = MarcoOperation.BuildLKVIndexBindingTag(bindVar);
                    }
                }
            }
        }
    }
}
