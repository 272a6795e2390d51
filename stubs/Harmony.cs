// Stand-in for the one member that BepInEx's own Harmony fork adds over Lib.Harmony:
// Harmony.CreateAndPatchAll(Type, string), done here with Lib.Harmony's own calls.

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Type type, string harmonyInstanceId)
            {
                var harmony = new Harmony(harmonyInstanceId);
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}
