/*
 * Shows the activation flow end to end: it makes one product code, issues a permanent and then a
 * monthly key for it, prints each key's validity, kind and expiry, and then writes one audit
 * entry.
 */
using System;
using ActivatorLib;

string password = args.Length > 0 ? args[0] : "";
try
{
    string productCode = KeyManager.GenerateProductCode();
    Console.WriteLine($"Product code: {productCode}");
    foreach (bool isMonthly in new[] { false, true })
    {
        string key = KeyManager.GenerateActivationKey(productCode, password, isMonthly);
        DateTime? expiration = KeyManager.GetExpirationDate(key);
        Console.WriteLine($"{(isMonthly ? "Monthly" : "Permanent")} key: {key}");
        Console.WriteLine($"  valid: {KeyManager.ValidateActivationKey(productCode, key, password)}, monthly: {KeyManager.IsMonthlyKey(key)}, expires (UTC): {expiration?.ToString("yyyy-MM-dd HH:mm:ss") ?? "never"}");
    }
    AuditLogger.LogAccess("Example", "1", "Example User", "Admin");
    Console.WriteLine($"Access logged to {AppDomain.CurrentDomain.BaseDirectory}LegacyAccessLog.txt");
    return 0;
}
catch (UnauthorizedAccessException ex)
{
    // A password that KeyManager rejects ends the run here with exit code 1.
    Console.WriteLine(ex.Message);
    return 1;
}
