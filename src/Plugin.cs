/*
 * Reorders the folders and blueprint files that the game's blueprint browser lists, using a mode
 * kept in a config entry. Awake stores the logger and the mode, then applies the patches. A
 * transpiler points the two Directory listing calls in SetCurrentDirectory at wrappers that sort
 * by timestamp unless the mode is Name. A postfix on _OnCreate copies the Show in Explorer button
 * into a sort button. Clicking it cycles the shared mode, updates the label and lists the current
 * directory again.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace BlueprintSort
{
    public enum SortMode { Name, Updated, Created }

    [BepInPlugin(Guid, "Blueprint Sort", Version)]
    [BepInProcess("DSPGAME.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.tornetra.dsp.blueprintsort";
        public const string Version = "1.0.1";
        internal static ManualLogSource Log;
        internal static ConfigEntry<SortMode> Mode;

        void Awake()
        {
            // Log and Mode must be set before patching, since every patch method reads them
            // through these static fields.
            Log = Logger;
            Mode = Config.Bind("General", "SortOrder", SortMode.Updated,
                "Order of the Blueprint Library. Name = the game's alphabetical " +
                "order, Updated = most recently saved first, Created = most " +
                "recently created first. The Sort button in the library cycles " +
                "through these.");
            Harmony.CreateAndPatchAll(typeof(BrowserPatch), Guid);
        }
    }

    [HarmonyPatch(typeof(UIBlueprintBrowser))]
    internal static class BrowserPatch
    {
        /// <summary>
        /// These hold the button from the latest _OnCreate; UpdateLabel does nothing while
        /// sortLabel is still null.
        /// </summary>
        static Button sortButton;
        static Text sortLabel;
        static ManualLogSource Log => Plugin.Log;

        // Replace the two directory listings in SetCurrentDirectory with
        // sorted versions, so entries are already in order when the browser
        // adds them.
        [HarmonyTranspiler, HarmonyPatch("SetCurrentDirectory")]
        static IEnumerable<CodeInstruction> SortListings(IEnumerable<CodeInstruction> instructions)
        {
            // Only calls to the (path, pattern, SearchOption) overloads match; calls to other
            // overloads are left unchanged.
            var args = new[] { typeof(string), typeof(string), typeof(SearchOption) };
            var getDirs = AccessTools.Method(typeof(Directory), "GetDirectories", args);
            var getFiles = AccessTools.Method(typeof(Directory), "GetFiles", args);
            int replaced = 0;
            foreach (var instruction in instructions)
            {
                if (instruction.Calls(getDirs))
                {
                    // The wrapper takes the same parameters and return type, so the stack around
                    // the call instruction stays valid.
                    instruction.operand = AccessTools.Method(typeof(BrowserPatch), "GetDirectories");
                    replaced++;
                }
                else if (instruction.Calls(getFiles))
                {
                    instruction.operand = AccessTools.Method(typeof(BrowserPatch), "GetFiles");
                    replaced++;
                }
                yield return instruction;
            }
            // A count other than 2 is only logged; the code is yielded either way, with whatever
            // calls were replaced.
            if (replaced != 2)
            {
                Log.LogWarning($"Expected 2 directory listings in SetCurrentDirectory, patched {replaced}");
            }
        }

        public static string[] GetDirectories(string path, string pattern, SearchOption option)
        {
            return Sort(Directory.GetDirectories(path, pattern, option), isDir: true);
        }

        public static string[] GetFiles(string path, string pattern, SearchOption option)
        {
            return Sort(Directory.GetFiles(path, pattern, option), isDir: false);
        }

        static string[] Sort(string[] paths, bool isDir)
        {
            var mode = Plugin.Mode.Value;
            // In Name mode, or with zero or one entry, the array from Directory is returned in its
            // listed order.
            if (mode == SortMode.Name || paths.Length < 2) return paths;
            // Each key is computed once per entry, and equal stamps fall back to a
            // case-insensitive path order, newest first. Any exception while stamping or ordering
            // returns the unsorted array.
            try
            {
                // A folder's own timestamp does not follow the blueprints saved
                // inside it, so folders are ranked by their newest blueprint file.
                return paths
                    .OrderByDescending(p => Stamp(p, isDir, mode))
                    .ThenBy(p => p, StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }
            catch (Exception e)
            {
                Log.LogWarning($"Sorting failed, keeping name order: {e.Message}");
                return paths;
            }
        }

        /// <summary>
        /// A folder's stamp is the latest of its own time and every .txt file at any depth. For
        /// example, a folder written at 10:00 that holds a blueprint saved at 12:00 ranks as 12:00,
        /// ahead of a file saved at 11:00.
        /// </summary>
        static DateTime Stamp(string path, bool isDir, SortMode mode)
        {
            if (!isDir) return Time(new FileInfo(path), mode);
            var dir = new DirectoryInfo(path);
            var newest = Time(dir, mode);
            foreach (var file in dir.GetFiles("*.txt", SearchOption.AllDirectories))
            {
                var t = Time(file, mode);
                if (t > newest) newest = t;
            }
            return newest;
        }

        static DateTime Time(FileSystemInfo info, SortMode mode)
        {
            // Created mode reads the creation time; every other mode reads the last write time.
            // Both are in UTC.
            return mode == SortMode.Created ? info.CreationTimeUtc : info.LastWriteTimeUtc;
        }

        /// <summary>
        /// Low priority makes this run after postfixes at normal priority.
        /// </summary>
        [HarmonyPostfix, HarmonyPriority(Priority.Low), HarmonyPatch("_OnCreate")]
        static void AddSortButton(UIBlueprintBrowser __instance)
        {
            // Copy the existing Show in Explorer button so the new one has the
            // game's own style and size, and place it just left of that button.
            var explorer = __instance.GetComponentsInChildren<Button>(true)
                .FirstOrDefault(IsShowInExplorer);
            if (explorer == null)
            {
                Log.LogWarning("Show in Explorer button not found; sort only via config");
                return;
            }
            // The copy shares the original's parent, and worldPositionStays false keeps its local
            // layout values.
            var go = UnityEngine.Object.Instantiate(explorer.gameObject, explorer.transform.parent, worldPositionStays: false);
            go.name = "blueprint-sort-button";
            // Every Localizer copied with the clone, including those on inactive children, is
            // destroyed before the label text is set.
            foreach (var stray in go.GetComponentsInChildren<Localizer>(true))
            {
                UnityEngine.Object.DestroyImmediate(stray);
            }
            var rt = (RectTransform)go.transform;
            var src = (RectTransform)explorer.transform;
            // Step is the button width plus a 6 unit gap. A button 100 wide moves the copy 106
            // units left.
            var step = src.rect.width + 6;
            rt.anchoredPosition = src.anchoredPosition - new Vector2(step, 0f);
            // Shorten the address field so it does not run under the new button.
            if (!src.IsChildOf(__instance.addrTrans))
            {
                // Lowering offsetMax.x by the same step pulls the right edge of addrTrans in; this
                // is skipped when the explorer button sits inside it.
                __instance.addrTrans.offsetMax -= new Vector2(step, 0f);
            }

            var ui = go.GetComponent<UIButton>();
            if (ui != null)
            {
                ui.tips.tipTitle = "Blueprint sort order";
                ui.tips.tipText = "Click to switch between name, last updated " +
                    "and date created.";
            }

            sortButton = go.GetComponent<Button>();
            // A fresh event drops the listener copied from the explorer button, so the click only
            // cycles the sort. The lambda captures this browser instance.
            sortButton.onClick = new Button.ButtonClickedEvent();
            sortButton.onClick.AddListener(() => Cycle(__instance));
            sortLabel = go.GetComponentInChildren<Text>(true);
            UpdateLabel();
        }

        /// <summary>
        /// Matches on a persistent listener named ShowInExplorer rather than on the object's name.
        /// </summary>
        static bool IsShowInExplorer(Button b)
        {
            for (int i = 0; i < b.onClick.GetPersistentEventCount(); i++)
            {
                if (b.onClick.GetPersistentMethodName(i) == "ShowInExplorer") return true;
            }
            return false;
        }

        [HarmonyPostfix, HarmonyPatch("_OnOpen")]
        static void OnOpen()
        {
            // Refreshed on every open, because the config value can change while the browser is
            // closed.
            UpdateLabel();
        }

        static void Cycle(UIBlueprintBrowser browser)
        {
            // Steps Name, Updated, Created and back to Name; this relies on the enum's order and
            // on it having exactly three members.
            Plugin.Mode.Value = (SortMode)(((int)Plugin.Mode.Value + 1) % 3);
            UpdateLabel();
            // Listing the open directory again runs the patched listing, so the new order shows at
            // once.
            if (browser.currentDirectoryInfo != null)
            {
                browser.SetCurrentDirectory(browser.currentDirectoryInfo.FullName);
            }
            VFAudio.Create("ui-click-1", null, Vector3.zero, true);
        }

        static void UpdateLabel()
        {
            if (sortLabel == null) return;
            switch (Plugin.Mode.Value)
            {
                case SortMode.Updated: sortLabel.text = "Sort: Updated"; break;
                case SortMode.Created: sortLabel.text = "Sort: Created"; break;
                // The default case covers Name.
                default: sortLabel.text = "Sort: Name"; break;
            }
        }
    }
}
