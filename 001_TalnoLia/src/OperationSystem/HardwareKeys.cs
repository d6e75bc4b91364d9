/*
 * Publishes vendor and product identifier strings as static read-only fields, taken from
 * DevelopmentKeys during static initialization.
 */
using System.Management;
using System.Security.Cryptography;

namespace TalnoLia.OperationSystem
{
    public class HardwareKeys
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public static readonly string VendorID = DevelopmentKeys.VendorID;

        /// <summary>
        /// Being readonly, this keeps whatever value DevelopmentKeys held when initialized.
        /// </summary>
        public static readonly string ProductID = DevelopmentKeys.ProductID;
    }
}
