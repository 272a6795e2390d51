using BlueprintSort;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Patches and setting are process-wide: the plug-in is loaded once, in an empty game folder,
// and the tests of this one class run one at a time.
public class PluginTests
{
    static PluginTests()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        new GameObject("BepInEx").AddComponent<Plugin>();
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so each test lists its own empty folder.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    void Blueprint(string name, int days)
    {
        var path = Path.Combine(dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "");
        // Times are whole days from today's midnight UTC, so two files given the same days get
        // exactly equal write times.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.Date.AddDays(days));
    }

    // Linux takes creation as the older of change and write time, so with write times in the
    // future (each a day before the last) change times a moment apart decide.
    void CreatedApart(params string[] names) =>
        Array.ForEach(names, name => { Thread.Sleep(20); Blueprint(name, names.Length - Array.IndexOf(names, name)); });

    UIBlueprintBrowser Open(SortMode mode)
    {
        // Setting the value also rewrites the config file, because the stub's setter saves on
        // every set.
        Plugin.Mode.Value = mode;
        var browser = new GameObject("browser").AddComponent<UIBlueprintBrowser>();
        browser._OnCreate();
        browser._OnOpen();
        browser.SetCurrentDirectory(dir);
        return browser;
    }

    static string[] Names(UIBlueprintBrowser browser) => browser.listing.Select(Path.GetFileName).ToArray();

    static Button Find(Component browser, string name) =>
        browser.GetComponentsInChildren<Button>(true).Single(b => b.gameObject.name == name);

    static string Label(Component button) => button.gameObject.GetComponentInChildren<Text>(true).text;

    [Fact]
    public void UpdatedRanksFoldersByNewestBlueprintAtAnyDepthAndTiesByName()
    {
        foreach (var (name, days) in new[] { ("A/sub/new.txt", -1), ("B/b.txt", -5), ("BP-Tango.txt", -6), ("bp-sierra.txt", -6) })
            Blueprint(name, days);
        Directory.CreateDirectory(Path.Combine(dir, "Empty"));
        // Folder times are set after the files, since creating a file inside a folder updates that
        // folder's write time.
        foreach (var (folder, days) in new[] { ("A", -9), ("A/sub", -9), ("B", -9), ("Empty", -3) })
            Directory.SetLastWriteTimeUtc(Path.Combine(dir, folder), DateTime.UtcNow.Date.AddDays(days));
        // A ranks first through new.txt at -1 day two levels down, despite its own -9; Empty has
        // no blueprint and ranks by its own -3; B ranks by b.txt at -5; the two files tie at -6
        // and go by name without regard to case, sierra before Tango.
        Assert.Equal(["A", "Empty", "B", "bp-sierra.txt", "BP-Tango.txt"], Names(Open(SortMode.Updated)));
    }

    [Fact]
    public void CreatedRanksByCreationTime()
    {
        CreatedApart("F/f.txt", "G/g.txt", "x.txt", "y.txt");
        // G/g.txt was created after F/f.txt and y.txt after x.txt, so newest first gives G, F,
        // then y.txt, x.txt, with the folders ahead of the files.
        Assert.Equal(["G", "F", "y.txt", "x.txt"], Names(Open(SortMode.Created)));
    }

    [Fact]
    public void NameKeepsTheListingAsReturned()
    {
        Array.ForEach(["d", "b", "e", "a", "c"], name => Blueprint(name + ".txt", 0));
        var returned = Directory.GetFiles(dir);
        // Write times rise in the returned order, so any newest-first sort would reverse it; Name
        // must leave it untouched.
        for (var i = 0; i < returned.Length; i++) File.SetLastWriteTimeUtc(returned[i], DateTime.UtcNow.AddDays(i));
        Assert.Equal(returned, Open(SortMode.Name).listing);
    }

    [Fact]
    public void SortButtonStandsLeftOfExplorerAndEachClickMovesTheOrderOn()
    {
        CreatedApart("x.txt", "y.txt");
        var browser = Open(SortMode.Created);
        var explorer = Find(browser, "show-in-explorer");
        var sort = Find(browser, "blueprint-sort-button");
        var place = (RectTransform)explorer.transform;
        var step = place.rect.width + 6;
        Assert.Equal((place.anchoredPosition.x - step, -step), (((RectTransform)sort.transform).anchoredPosition.x, browser.addrTrans.offsetMax.x));
        Assert.Equal(["Sort: Created", "Blueprint sort order", "Show in Explorer", "Show in Explorer"],
            new[] { sort, explorer }.SelectMany(b => new[] { Label(b), b.gameObject.GetComponent<UIButton>().tips.tipTitle }));
        Assert.Empty(sort.GetComponentsInChildren<Localizer>(true));

        // Output is captured so that any warning the plug-in logs, which the stub's logger writes
        // there, fails the last assertion.
        var output = new StringWriter();
        Console.SetOut(output);
        foreach (var mode in new[] { SortMode.Name, SortMode.Updated })
        {
            sort.onClick.Invoke();
            Assert.Equal("Sort: " + mode, Label(sort));
            // The path is relative, so it resolves inside the temporary folder that the static
            // constructor made current.
            Assert.Contains("SortOrder = " + mode, File.ReadAllText("BepInEx/config/com.tornetra.dsp.blueprintsort.cfg"));
        }
        // x.txt has the later write time (+2 days against +1), so Updated puts it first, whereas
        // Created would put y.txt first; the clicks therefore sorted the listing again.
        Assert.Equal(["x.txt", "y.txt"], Names(browser));
        Assert.Empty(output.ToString());
    }

    [Fact]
    public void WithoutShowInExplorerThereIsNoSortButtonAndTheBrowserStillLists()
    {
        CreatedApart("x.txt", "y.txt");
        Plugin.Mode.Value = SortMode.Created;
        var browser = new GameObject("browser").AddComponent<UIBlueprintBrowser>();
        // The browser was never given _OnCreate, so it has no children and no show-in-explorer
        // button to place the sort button beside.
        AccessTools.Method(typeof(BrowserPatch), "AddSortButton").Invoke(null, [browser]);
        Assert.Empty(browser.GetComponentsInChildren<Button>(true));
        browser.SetCurrentDirectory(dir);
        // Still sorted by Created, because y.txt was written 20 ms after x.txt.
        Assert.Equal(["y.txt", "x.txt"], Names(browser));
    }

    [Fact]
    public void OnOpenShowsTheSettingChangedWhileClosed()
    {
        var browser = Open(SortMode.Updated);
        Plugin.Mode.Value = SortMode.Name;
        browser._OnOpen();
        Assert.Equal("Sort: Name", Label(Find(browser, "blueprint-sort-button")));
    }

    [Fact]
    public void AnIOErrorKeepsTheListingAsReturned()
    {
        // A folder nested past the longest path that the system opens fails to search.
        var top = Path.Combine(dir, "deep");
        var path = Directory.CreateDirectory(Path.Combine(top, Path.Combine(Enumerable.Repeat("x", 17).ToArray()))).FullName;
        // Renaming from the deepest folder upward keeps each parent's path valid while it is
        // renamed; 17 names of 251 characters each make a path of over 4,000 characters.
        for (; path != top; path = Path.GetDirectoryName(path)) Directory.Move(path, path + new string('y', 250));
        Directory.CreateDirectory(Path.Combine(dir, "b"));
        // The failed search must leave the listing in the order that Directory.GetDirectories gave
        // it, unsorted.
        Assert.Equal(Directory.GetDirectories(dir), Open(SortMode.Updated).listing);
    }
}
