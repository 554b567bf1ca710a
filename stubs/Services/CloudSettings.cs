// Stand-in for the remote configuration service: no server is reachable, so every setting is the default given.
public static class CloudSettings
{
    public static bool GetBoolean(string key, bool defaultValue) { return defaultValue; }
}
