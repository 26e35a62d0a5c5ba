/*
 * Issues random product codes and HMAC-SHA256 activation keys derived from them, and checks those
 * keys later. Generating and validating both require the supplied password to equal the stored
 * key, which is also the HMAC key. A permanent key is the Base64 hash of the product code alone. A
 * monthly key appends a pipe and an expiry tick count that is also hashed, so changing the expiry
 * changes the expected hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ActivatorLib
{
    public static class KeyManager
    {
        private static string secretKey = "YOUR_SECRET_KEY"; // Default password

        public static string GenerateProductCode()
        {
            // Unique code: Combination of random characters
            string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"; // No 0, 1, I, O to avoid confusion
            // Each of the twenty characters is drawn from the 32-character set by a cryptographic
            // random generator.
            char[] stringChars = new char[20];

            for (int i = 0; i < stringChars.Length; i++)
            {
                stringChars[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
            }
            return new string(stringChars);
        }

        public static string GenerateActivationKey(string productCode, string password, bool isMonthly)
        {
            if (password != secretKey)
            {
                throw new UnauthorizedAccessException("Invalid password.");
            }

            string dataToHash = productCode;
            string expirationStr = "";

            if (isMonthly)
            {
                // The expiry is UTC now plus 30 days, as ticks. The tick count goes into both the
                // hashed text and the returned suffix.
                DateTime expiration = DateTime.UtcNow.AddDays(30);
                long ticks = expiration.Ticks;
                dataToHash = $"{productCode}|{ticks}";
                expirationStr = $"|{ticks}";
            }

            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                byte[] hashBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(dataToHash));
                return Convert.ToBase64String(hashBytes) + expirationStr;
            }
        }

        public static bool ValidateActivationKey(string productCode, string activationKey, string password)
        {
            if (password != secretKey)
            {
                throw new UnauthorizedAccessException("Invalid password.");
            }

            string[] parts = activationKey.Split('|');
            // Starts from the permanent-key hash. When the key has one expiry suffix, this is
            // replaced by rehashing the product code with that suffix exactly as written.
            string expectedKey = GenerateActivationKey(productCode, password, false);

            if (parts.Length == 2)
            {
                using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
                {
                    expectedKey = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{productCode}|{parts[1]}")));
                }
            }

            if (parts[0] != expectedKey)
            {
                return false;
            }

            if (parts.Length == 2)
            {
                // A suffix that is not a whole number fails the key even when the hash matched.
                if (long.TryParse(parts[1], out long ticks))
                {
                    DateTime expiration = new DateTime(ticks);
                    return DateTime.UtcNow <= expiration;
                }
                return false;
            }

            return true;
        }

        public static bool IsMonthlyKey(string activationKey)
        {
            return activationKey.Contains("|");
        }

        public static DateTime? GetExpirationDate(string activationKey)
        {
            string[] parts = activationKey.Split('|');
            // This needs exactly one pipe and numeric ticks, otherwise it returns null.
            // IsMonthlyKey, by contrast, accepts any pipe.
            if (parts.Length == 2 && long.TryParse(parts[1], out long ticks))
            {
                return new DateTime(ticks);
            }
            return null;
        }
    }
}
