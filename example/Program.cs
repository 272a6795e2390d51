#:project ../src/BlueprintSort.csproj
#:property PublishAot=false
// Does the host's part: loads the plug-in as BepInEx does, opens the Blueprint Library as the
// game does, lists the folder given on the command line, then clicks the Sort button three
// times. Run it from a folder that stands for the game's folder.
using BlueprintSort;
using UnityEngine;
using UnityEngine.UI;

new GameObject("BepInEx_Manager").AddComponent<Plugin>();
var browser = new GameObject("Blueprint Browser").AddComponent<UIBlueprintBrowser>();
browser._OnCreate();
browser._OnOpen();
browser.SetCurrentDirectory(args[0]);
var sort = browser.GetComponentsInChildren<Button>(true).First(b => b.gameObject.name == "blueprint-sort-button");
for (var click = 0; ; click++)
{
    Console.WriteLine(sort.gameObject.GetComponentInChildren<Text>(true).text);
    foreach (var entry in browser.listing)
    {
        Console.WriteLine("  " + Path.GetFileName(entry) + (Directory.Exists(entry) ? "/" : ""));
    }
    if (click == 3) break;
    sort.onClick.Invoke();
}
