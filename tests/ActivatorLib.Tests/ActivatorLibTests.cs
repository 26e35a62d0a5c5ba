/*
 * Exercises KeyManager and AuditLogger through their public calls only. Keys come in two shapes,
 * which the tests take apart by hand. A permanent key holds no '|'. A monthly key is a signature,
 * then '|', then the expiry in ticks. Each test makes its own fresh product code, so no test's
 * keys meet another test's.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ActivatorLib;
using Xunit;

public class ActivatorLibTests
{
    const string Password = "YOUR_SECRET_KEY";

    [Fact]
    public void ProductCodeIsTwentyUnambiguousRandomCharacters()
    {
        string code = KeyManager.GenerateProductCode();
        Assert.Equal(20, code.Length);
        // The allowed alphabet has 32 characters: 24 letters and 8 digits.
        Assert.All(code, c => Assert.Contains(c, "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"));
        // Two codes made in a row must differ, and with 32^20 possible codes a chance clash is
        // negligible.
        Assert.NotEqual(code, KeyManager.GenerateProductCode());
    }

    [Fact]
    public void IssuesPermanentAndMonthlyKeysOnlyWithThePassword()
    {
        string code = KeyManager.GenerateProductCode();
        Assert.DoesNotContain("|", KeyManager.GenerateActivationKey(code, Password, false));
        string[] parts = KeyManager.GenerateActivationKey(code, Password, true).Split('|');
        Assert.Equal(2, parts.Length);
        // The ticks read as a UTC time about 30 days ahead. The upper bound holds because this
        // UtcNow is read after the key was made. The 0.1-day slack lets the check run up to 2.4
        // hours later.
        Assert.InRange(new DateTime(long.Parse(parts[1])), DateTime.UtcNow.AddDays(29.9), DateTime.UtcNow.AddDays(30));
        Assert.Throws<UnauthorizedAccessException>(() => KeyManager.GenerateActivationKey(code, "wrong", false));
    }

    [Fact]
    public void ValidatesKeysForTheirOwnProductCode()
    {
        string code = KeyManager.GenerateProductCode();
        Assert.True(KeyManager.ValidateActivationKey(code, KeyManager.GenerateActivationKey(code, Password, false), Password));
        Assert.True(KeyManager.ValidateActivationKey(code, KeyManager.GenerateActivationKey(code, Password, true), Password));
        // A made-up key still throws, so a wrong password is refused whatever the key looks like.
        Assert.Throws<UnauthorizedAccessException>(() => KeyManager.ValidateActivationKey(code, "key", "wrong"));
    }

    [Fact]
    public void RefusesForeignTamperedAndExpiredKeys()
    {
        string code = KeyManager.GenerateProductCode();
        string other = KeyManager.GenerateProductCode();
        string monthly = KeyManager.GenerateActivationKey(code, Password, true);
        string[] parts = monthly.Split('|');
        long ticks = long.Parse(parts[1]);
        // A key made for one code must fail for another code, so the signature has to cover the
        // product code.
        Assert.False(KeyManager.ValidateActivationKey(other, KeyManager.GenerateActivationKey(code, Password, false), Password));
        Assert.False(KeyManager.ValidateActivationKey(other, monthly, Password));
        // Moving the expiry by a single tick must break the signature, so the expiry is signed as
        // well.
        Assert.False(KeyManager.ValidateActivationKey(code, $"{parts[0]}|{ticks + 1}", Password));
        // A non-numeric expiry must give false rather than throw.
        Assert.False(KeyManager.ValidateActivationKey(code, $"{parts[0]}|abc", Password));

        // The library only signs expiries ahead, so a past one is signed here as KeyManager does.
        long past = DateTime.UtcNow.AddDays(-1).Ticks;
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Password));
        // The signed text is the product code, '|' and the ticks. It is hashed with the password
        // as the HMAC key and Base64-encoded, and then '|' and the ticks are appended.
        string expired = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{code}|{past}"))) + $"|{past}";
        Assert.False(KeyManager.ValidateActivationKey(code, expired, Password));
    }

    [Fact]
    public void ReadsKindAndExpiryOfAKey()
    {
        string code = KeyManager.GenerateProductCode();
        string permanent = KeyManager.GenerateActivationKey(code, Password, false);
        string monthly = KeyManager.GenerateActivationKey(code, Password, true);
        Assert.False(KeyManager.IsMonthlyKey(permanent));
        Assert.True(KeyManager.IsMonthlyKey(monthly));
        Assert.Null(KeyManager.GetExpirationDate(permanent));
        // The expiry date carries exactly the ticks written in the key.
        Assert.Equal(long.Parse(monthly.Split('|')[1]), KeyManager.GetExpirationDate(monthly)?.Ticks);
    }

    [Fact]
    public void AuditLogAppendsOneLinePerAccess()
    {
        string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LegacyAccessLog.txt");
        AuditLogger.LogAccess("Settings", "7", "Ann", "Manager");
        AuditLogger.LogAccess("Login", "", "", "None");
        // The log only grows, across runs too, so only its last two lines belong to this test.
        string[] last = File.ReadAllLines(logPath).TakeLast(2).ToArray();
        Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} \| Form: Settings \| User: Ann \(7\) \| Role: Manager$", last[0]);
        // An empty user name is logged as Unauthenticated, with no id in brackets.
        Assert.EndsWith("| Form: Login | User: Unauthenticated | Role: None", last[1]);
    }
}
