// Stand-in for Unity IAP receipt validation: a plain stand-in that accepts only receipts this stand-in signed; the tangles hold no key.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class CrossPlatformValidator
    {
        // Random per process: no receipt made elsewhere or in an earlier run validates.
        private static readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);

        /// <summary>
        /// All three arguments are ignored in this stub; Unity's validator checks Google receipts
        /// with the public key and Apple receipts against the root certificate.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        internal static string MakeReceipt(string productId)
        {
            string tx = Guid.NewGuid().ToString("N");
            string date = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            return JsonSerializer.Serialize(new
            {
                Store = "StandIn", TransactionID = tx, ProductID = productId, PurchaseDate = date,
                Signature = Sign(productId, tx, date)
            });
        }

        private static string Sign(string id, string tx, string date)
        {
            return Convert.ToBase64String(HMACSHA256.HashData(_secret, Encoding.UTF8.GetBytes(id + "\n" + tx + "\n" + date)));
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            string id, tx, date, sig;
            try
            {
                // Reads ProductID, PurchaseDate and Signature from the top level, the fields of
                // this stub's own receipt format; a Unity IAP receipt keeps the store's data in
                // its Payload field.
                JsonElement r = JsonDocument.Parse(unityIAPReceipt).RootElement;
                id = r.GetProperty("ProductID").GetString();
                tx = r.GetProperty("TransactionID").GetString();
                date = r.GetProperty("PurchaseDate").GetString();
                sig = r.GetProperty("Signature").GetString();
            }
            catch (Exception)
            {
                throw new IAPSecurityException("Malformed receipt");
            }
            if (id == null || tx == null || date == null || sig != Sign(id, tx, date))
                throw new IAPSecurityException("Receipt signature does not match");
            DateTime when = DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return new IPurchaseReceipt[] { new Receipt { productID = id, transactionID = tx, purchaseDate = when } };
        }

        private class Receipt : IPurchaseReceipt
        {
            public string productID { get; set; }
            public DateTime purchaseDate { get; set; }
            public string transactionID { get; set; }
        }
    }
}
