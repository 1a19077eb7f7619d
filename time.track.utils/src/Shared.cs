using log4net;
using log4net.Config;

namespace time.track.utils
{
    public class Shared
    {
        private static ILog log;
        public static ILog Log
        {
            get
            {
                if (log == null)
                {
                    // Logging is configured from the application config before the first logger is
                    // handed out.
                    XmlConfigurator.Configure();
                    log = LogManager.GetLogger(typeof(Shared));
                }
                return log;
            }
        }

        private static ILog serviceLog;
        public static ILog ServiceLog
        {
            get
            {
                if (serviceLog == null)
                {
                    XmlConfigurator.Configure();
                    // The logger is named "ServiceLog" rather than by type, so the config can
                    // route service output separately.
                    serviceLog = LogManager.GetLogger("ServiceLog");
                }
                return serviceLog;
            }
        }

        /// <summary>
        /// Discrimina entre tipus d'entrada i no entrada a partir de l'id del tipus de moviment
        /// </summary>
        /// <param name="idMovimentsType"></param>
        /// <returns>True -> En cas d'Entrada -> False en no entrada</returns>
        public static bool IsEntryMovement(string idMovimentsType, bool includeTasks = false)
        {
            // A string switch compares ordinally and case-sensitively, so a null id or the same id
            // written in uppercase falls to default and returns false.
            switch (idMovimentsType)
            {
                case "47dbbf47-5a16-4c7b-85eb-f85f88e83cce":
                case "e1129b5a-e175-4e50-8a4c-01a4f89d5a53":
                case "efbee471-0088-4938-b963-2d3ef7b63a55":
                    return true;
                case "84d060d0-e5a8-45f9-b867-5f3553d9418c":
                    // The task movement type counts as an entry only when the caller sets
                    // includeTasks. By default it is treated as neither entry nor exit.
                    return includeTasks;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Discrimina entre tipus de sortida i no sortida a partir de l'id del tipus de moviment
        /// </summary>
        /// <param name="idMovimentsType"></param>
        /// <returns>True -> En cas de Sortida -> False en no sortida</returns>
        public static bool IsExitMovement(string idMovimentsType, bool includeTasks = false)
        {
            switch (idMovimentsType)
            {
                case "15fdeb65-f005-4af2-bce3-b65007b2044a":
                case "0570cc01-35b1-4060-a64b-dc047fcb5276":
                case "537680e4-965b-4464-a75d-9571fca36bb5":
                    return true;
                case "414bd01e-d4f4-4873-a2f2-30b748b36440":
                    // The task exit type counts as an exit only when includeTasks is set.
                    return includeTasks;
                default:
                    return false;

            }
        }
    }
}
