using time.track.logic;

namespace time.track.Data
{
    /// <summary>
    /// The stored birth and join dates are kept in the settings file's format, under this key.
    /// </summary>
    public static class CryptorEngine
    {
        private const string Key = "time.track";

        public static string Decrypt(string text)
        {
            return Globals.Decode(text, Key);
        }
    }
}
