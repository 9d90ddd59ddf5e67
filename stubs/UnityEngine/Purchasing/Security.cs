// Stands in for Unity IAP receipt validation (UnityEngine.Purchasing.Security): checks a receipt's store signature with the app's key, refusing what it cannot verify.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }
        public string transactionID { get; private set; }
        public string packageName { get; private set; }
        public string purchaseToken { get; private set; }

        public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.packageName = packageName;
            this.purchaseToken = purchaseToken;
        }
    }

    // The app's Google Play licence key; none is configured on this machine, so no receipt verifies.
    public static class GooglePlayTangle
    {
        public static byte[] Data() { return Array.Empty<byte>(); }
    }

    // Apple's root certificate; none is configured on this machine.
    public static class AppleTangle
    {
        public static byte[] Data() { return Array.Empty<byte>(); }
    }

    public class CrossPlatformValidator
    {
        readonly byte[] googlePublicKey;
        readonly string appBundleId;

        /// <summary>
        /// The Apple certificate is dropped, so Validate turns down every Apple receipt as an
        /// unsupported store, where Unity IAP checks such receipts against this certificate.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
            this.googlePublicKey = googlePublicKey;
            this.appBundleId = appBundleId;
        }

        // Google Play receipts only (the Android build): the purchase json must carry a valid SHA1withRSA signature by the app's key.
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            JObject purchase;
            try
            {
                JObject receipt = JObject.Parse(unityIAPReceipt);
                if ((string)receipt["Store"] != "GooglePlay")
                    throw new IAPSecurityException("Store not supported: " + receipt["Store"]);
                JObject payload = JObject.Parse((string)receipt["Payload"]);
                string json = (string)payload["json"];
                byte[] signature = Convert.FromBase64String((string)payload["signature"] ?? "");
                // Each failure here comes out as a plain IAPSecurityException told apart only by
                // its message, where Unity IAP throws subclasses such as InvalidSignatureException
                // and InvalidBundleIdException.
                if (googlePublicKey == null || googlePublicKey.Length == 0 || signature.Length == 0)
                    throw new IAPSecurityException("Receipt can not be verified");
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(googlePublicKey, out _);
                    if (!rsa.VerifyData(Encoding.UTF8.GetBytes(json), signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
                        throw new IAPSecurityException("Invalid signature");
                }
                purchase = JObject.Parse(json);
            }
            catch (IAPSecurityException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new IAPSecurityException("Invalid receipt: " + ex.Message);
            }
            if ((string)purchase["packageName"] != appBundleId)
                throw new IAPSecurityException("Invalid bundle id: " + purchase["packageName"]);
            return new IPurchaseReceipt[]
            {
                new GooglePlayReceipt((string)purchase["productId"], (string)purchase["orderId"], (string)purchase["packageName"], (string)purchase["purchaseToken"])
            };
        }
    }
}
