// Stand-in for the product's security service: the signed-in user's rights are a set that the
// host fills (empty at start). It signs no one in and grants nothing by itself.
using System.Collections.Generic;
using System.Windows.Forms;

namespace DG.DB.Records.SecurityBL
{
    public static class FieldLevelSecurity
    {
        public static HashSet<long> UserRights { get; } = new HashSet<long>();

        /// <summary>
        /// Right 0 (not set) is always authorized.
        /// </summary>
        public static bool IsUserAuthorized(long lRight, Form oForm)
        {
            return lRight == 0 || UserRights.Contains(lRight);
        }
    }
}
