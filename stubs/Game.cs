// Stand-in for the game (DSPGAME.exe): the Blueprint Library browser and the other game
// classes that the plug-in touches, written from its calls. Nothing is drawn or played.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// _OnCreate adds an address transform and a Show in Explorer button wired to ShowInExplorer;
/// SetCurrentDirectory clears listing and refills it with the folder's top-level subfolders, then
/// its .txt files.
/// </summary>
public class UIBlueprintBrowser : MonoBehaviour
{
    public RectTransform addrTrans;
    public DirectoryInfo currentDirectoryInfo;
    // The current folder's folders, then its blueprints, as listed.
    public readonly List<string> listing = new();

    public void _OnCreate()
    {
        addrTrans = (RectTransform)new GameObject("address").transform;
        addrTrans.SetParent(transform);
        var explorer = new GameObject("show-in-explorer");
        explorer.transform.SetParent(transform);
        var rect = (RectTransform)explorer.transform;
        rect.rect.width = 80;
        rect.anchoredPosition = new Vector2(-20, -50);
        explorer.AddComponent<Button>().onClick.persistent.Add((this, nameof(ShowInExplorer)));
        explorer.AddComponent<UIButton>().tips.tipTitle = "Show in Explorer";
        var label = new GameObject("text");
        label.transform.SetParent(explorer.transform);
        label.AddComponent<Text>().text = "Show in Explorer";
        label.AddComponent<Localizer>();
    }

    public void _OnOpen() { }

    public void SetCurrentDirectory(string path)
    {
        currentDirectoryInfo = new DirectoryInfo(path);
        listing.Clear();
        listing.AddRange(Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly));
        listing.AddRange(Directory.GetFiles(path, "*.txt", SearchOption.TopDirectoryOnly));
    }

    public void ShowInExplorer() => Console.WriteLine("Explorer would open " + currentDirectoryInfo?.FullName);
}

public class UIButton : MonoBehaviour
{
    public TipSettings tips;

    public struct TipSettings
    {
        public string tipTitle, tipText;
    }
}

public class Localizer : MonoBehaviour { }

public static class VFAudio
{
    public static void Create(string name, Transform follow, Vector3 position, bool play) { }
}
