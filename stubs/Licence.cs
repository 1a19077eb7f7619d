// Stand-in for the licensing service, which is not part of this project: it always refuses.
// Every permission string is empty and no optional module is licensed.
using System;

namespace time.track.logic
{
    public class Licence
    {
        public bool EticadataProcess { get; }

        public string GetLicenceInfo(string application)
        {
            return "";
        }

        public string GetLicenceInfoCloud(string clientId, Logic logic, string application)
        {
            return "";
        }

        public static string GetHardwareID()
        {
            return Environment.MachineName;
        }
    }
}
