using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace onlineactivator
{
    /// <summary>
    /// The product chosen in the activator and the Cryptlex values derived from it. The setters
    /// run in the order cbProducts_SelectedIndexChanged calls them, each reading what the one
    /// before it set.
    /// </summary>
    public static class globalVar
    {
        public const string appName = "Online Activator";

        /// <summary>
        /// The products offered, by product type ID; the combo shows the names.
        /// </summary>
        public static readonly Dictionary<string, string> dictphysicalProducts = new Dictionary<string, string>
        {
            { "1", "GarreNex" }
        };

        /// <summary>
        /// Cryptlex product ID of each product type.
        /// </summary>
        private static readonly Dictionary<string, string> dictCryptlexProductIDs = new Dictionary<string, string>
        {
            { "1", "6b3c1f52-0d4e-4a57-9a61-2f0c8e7d4b19" }
        };

        public static string productName;
        public static string productTypeID;
        public static string cryptlexProductName;
        public static string cryptlexProductID;
        public static string cryptlexProductDatPath;

        public static void setProductName(string name)
        {
            productName = name;
        }

        public static void setProductTypeID(string name)
        {
            productTypeID = dictphysicalProducts.First(p => p.Value == name).Key;
        }

        public static void setCryptlextProductName()
        {
            cryptlexProductName = productName.Replace(" ", "");
        }

        public static void setCryptlexProductID()
        {
            cryptlexProductID = dictCryptlexProductIDs[productTypeID];
        }

        /// <summary>
        /// The product file ships beside the activator, named after the product.
        /// </summary>
        public static void setCryptlexProductDatPath()
        {
            cryptlexProductDatPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cryptlexProductName + ".dat");
        }
    }
}
