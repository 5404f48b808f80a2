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
                    // The flag is set before loading, so a loader that throws is never retried on
                    // later init calls.
                    _initialized = true;
                    loadResources(self);
                }
            } catch (Exception) {
            }
        });
    }
}
