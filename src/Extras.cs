using System;

internal static class Extras
{
    private static bool _initialized;

    public static On.RainWorld.hook_OnModsInit WrapInit(Action<RainWorld> loadResources) {
        return new On.RainWorld.hook_OnModsInit((orig, self) =>
        {
            orig(self);
            try {
                if (!_initialized) {
                    // The flag is set once loading succeeds, so a loader that throws is reported
                    // and tried again on a later init call.
                    loadResources(self);
                    _initialized = true;
                }
            } catch (Exception e) {
                Frosted.Plugin.FLogger.LogError(e);
            }
        });
    }
}
