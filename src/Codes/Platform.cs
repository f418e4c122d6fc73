using System;
using KeyGuard.Core;

namespace Codes
{
    public static class Platform
    {
        private const int ErrorInsufficientBuffer = 122;
        private const int AppModelErrorNoPackage = 15700;

        /// <summary>
        /// True only when the process runs with a package identity (MSIX). A process without one
        /// gets APPMODEL_ERROR_NO_PACKAGE; any failure to ask counts as not packaged.
        /// </summary>
        public static bool IsPackagedWin()
        {
            try
            {
                uint length = 0;
                int result = NativeMethods.GetCurrentPackageFullName(ref length, null);
                if (result == ErrorInsufficientBuffer) return true;
                if (result != AppModelErrorNoPackage) AppLogger.Warn("package-identity-check-failed code=" + result);
                return false;
            }
            catch (Exception ex)
            {
                AppLogger.Warn("package-identity-check-failed message=" + ex.Message);
                return false;
            }
        }
    }
}
