/*
 * Appends one pipe-separated line per call to a text file in the application's base directory,
 * recording local time, form, user and role.
 */
using System;
using System.IO;

namespace ActivatorLib
{
    public static class AuditLogger
    {
        public static void LogAccess(string formName, string cashierID, string cashierName, string role)
        {
            // A null or empty name logs the user as unauthenticated, whatever the ID holds.
            string userStr = string.IsNullOrEmpty(cashierName)
                ? "Unauthenticated"
                : $"{cashierName} ({cashierID})";

            string logEntry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} | Form: {formName} | User: {userStr} | Role: {role}";

            string logPath = AppDomain.CurrentDomain.BaseDirectory + "LegacyAccessLog.txt";
            File.AppendAllText(logPath, logEntry + Environment.NewLine);
        }
    }
}
