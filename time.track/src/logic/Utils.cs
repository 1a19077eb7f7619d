/*
 * Static helpers for the logic layer: finding this machine's IPv4 address, parsing booleans with a
 * fallback, and filling alert templates by plain text replacement. None of them keeps state.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;

namespace time.track.logic
{
    public static class Utils
    {
        /// <summary>
        /// This machine's first IPv4 address, or "" when it has none.
        /// </summary>
        public static string LocalIPAddress()
        {
            foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                // Only IPv4 counts, and the first IPv4 entry in the order DNS returns wins; IPv6
                // and other families are skipped.
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return "";
        }

        public static bool GetBoolFromString(string text, bool defaultValue)
        {
            bool value;
            // For example "true", "TRUE" or " True " parse, while "1", "yes", empty or null return
            // defaultValue.
            return bool.TryParse(text, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Fills the placeholders of an alert template: each named parameter fills the placeholder
        /// named after it, the employee's and the visitor's name come from their rows.
        /// </summary>
        public static string replaceStringTemplates(DataTable dtEmployee, string template, DateTime date, string movimentFailure, string alertLimit,
                                                    string hoursTotal, string daysTotal, string documentType, DataRow drVisitor, string unused1,
                                                    string unused2, string deviceName, string unused3, string portalURL, string lateTotalTime)
        {
            string text = template ?? "";
            // The name placeholders stay in the text when there is no employee row or no visitor
            // row.
            if (dtEmployee != null && dtEmployee.Rows.Count > 0)
            {
                text = text.Replace("[EmployeeName]", dtEmployee.Rows[0]["name"].ToString());
            }
            if (drVisitor != null)
            {
                text = text.Replace("[VisitorName]", drVisitor["name"].ToString());
            }
            // Replacements are literal, case-sensitive and replace every occurrence; a placeholder
            // given an empty argument is removed, e.g. "Late: [LateTotalTime]" with "" becomes
            // "Late: ".
            return text.Replace("[Date]", date.ToShortDateString())
                       .Replace("[MovimentFailure]", movimentFailure)
                       .Replace("[AlertLimit]", alertLimit)
                       .Replace("[HoursTotal]", hoursTotal)
                       .Replace("[DaysTotal]", daysTotal)
                       .Replace("[DocumentType]", documentType)
                       .Replace("[DeviceName]", deviceName)
                       .Replace("[PortalURL]", portalURL)
                       .Replace("[LateTotalTime]", lateTotalTime);
        }
    }
}
