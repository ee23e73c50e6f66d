/*
 * Holds constant string keys, one per page, so code that refers to a page can use these names
 * instead of repeating the literal values.
 */
namespace JalteZa.Constants
{
    public static class Pages
    {
        public const string HOME = "home";
        public const string SETTINGS = "settings";
        public const string CONNECTED_SERVICES = "connected-services";
        public const string CALLING_TESTER = "calling-tester";
        public const string PLAYER_TESTER = "player-tester";
        public const string ACTIVATORS = "activators";
        public const string SERVICE_PING = "ping";
    }
}
