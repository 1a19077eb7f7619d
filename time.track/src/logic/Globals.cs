using System;
using System.Text;

namespace time.track.logic
{
    public static class Globals
    {
        /// <summary>
        /// Reads the format of AppSettings.txt: Base64 text whose bytes were XOR-ed, in turn, with
        /// the UTF-8 bytes of the key.
        /// </summary>
        public static string Decode(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= keyBytes[i % keyBytes.Length];
            }
            return Encoding.UTF8.GetString(data);
        }
    }
}
