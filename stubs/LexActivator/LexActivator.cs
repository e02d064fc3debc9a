// Stand-in for Cryptlex's LexActivator client (not served by any registry here). It keeps the
// product and key it is given, but its licence server always refuses: no call ever
// yields LA_OK, no licence is genuine, and every activation is refused with LA_E_ACTIVATION_REFUSED.
using System;

namespace Cryptlex
{
    public static class LexStatusCodes
    {
        public const int LA_OK = 0;
        public const int LA_FAIL = 1;
        public const int LA_EXPIRED = 2;
        public const int LA_SUSPENDED = 3;
        public const int LA_GRACE_PERIOD_OVER = 4;
        public const int LA_E_PRODUCT_ID = 10;
        public const int LA_E_LICENSE_KEY = 11;
        /// <summary>
        /// This stand-in's own code: the licence server refused the activation.
        /// </summary>
        public const int LA_E_ACTIVATION_REFUSED = 12;
    }

    public class LexActivatorException : Exception
    {
        public LexActivatorException(int code) : base("LexActivator error " + code)
        {
        }
    }

    public static class LexActivator
    {
        public enum PermissionFlags
        {
            LA_USER = 1
        }

        private static string productId;
        private static string licenseKey = "";

        /// <summary>
        /// The product data file is only read by a real server request, which never succeeds here.
        /// </summary>
        public static void SetProductFile(string filePath)
        {
        }

        public static void SetProductId(string productId, PermissionFlags flags)
        {
            if (string.IsNullOrWhiteSpace(productId))
            {
                throw new LexActivatorException(LexStatusCodes.LA_E_PRODUCT_ID);
            }
            LexActivator.productId = productId;
        }

        public static string GetLicenseKey()
        {
            return licenseKey;
        }

        public static void SetLicenseKey(string licenseKey)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
            {
                throw new LexActivatorException(LexStatusCodes.LA_E_LICENSE_KEY);
            }
            LexActivator.licenseKey = licenseKey;
        }

        /// <summary>
        /// Metadata goes with an activation, and the server refuses every activation.
        /// </summary>
        public static void SetActivationMetadata(string key, string value)
        {
        }

        /// <summary>
        /// Nothing was ever activated, so no licence is genuine.
        /// </summary>
        public static int IsLicenseGenuine()
        {
            return productId == null ? LexStatusCodes.LA_E_PRODUCT_ID : LexStatusCodes.LA_FAIL;
        }

        /// <summary>
        /// The server refuses every activation; a missing product or key is refused before asking it.
        /// </summary>
        public static int ActivateLicense()
        {
            if (productId == null)
            {
                return LexStatusCodes.LA_E_PRODUCT_ID;
            }
            if (licenseKey.Length == 0)
            {
                return LexStatusCodes.LA_E_LICENSE_KEY;
            }
            return LexStatusCodes.LA_E_ACTIVATION_REFUSED;
        }
    }
}
