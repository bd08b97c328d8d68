/*
 * Maps host feature flags and connection state to short image-name tokens and a status colour.
 * Each bool method returns its fixed token when the flag is true and an empty string otherwise.
 * The two connection methods share one decision order: a positive connection count wins, then a
 * Ready last status, then a default.
 */
using Proxy.Common.Enums;

namespace Proxy.Common.Utils
{
    /// <summary>
    /// Holds no state; every result depends only on the arguments passed.
    /// </summary>
    public static class ImageHelper
    {
        // Declares methods that help select the appropriate image based on parameters of our similar methods

        public static string RCImage(bool bRC)
        {
            // A false flag yields an empty string rather than null, so callers can concatenate the
            // result into a name without a null check.
            if (bRC)
            {
                return "rc";
            }

            return string.Empty;
        }

        public static string CBImage(bool bCB)
        {
            if (bCB)
            {
                return "cb";
            }

            return string.Empty;
        }

        public static string FTImage(bool bFT)
        {
            if (bFT)
            {
                return "ft";
            }

            return string.Empty;
        }

        public static string RPImage(bool bRP)
        {
            if (bRP)
            {
                return "rp";
            }

            return string.Empty;
        }

        public static string RDImage(bool bRD)
        {
            if (bRD)
            {
                return "rd";
            }

            return string.Empty;
        }

        public static string CHImage(bool bCH)
        {
            if (bCH)
            {
                return "ch";
            }

            return string.Empty;
        }

        public static string SPImage(bool bSP)
        {
            if (bSP)
            {
                return "sp";
            }

            return string.Empty;
        }

        public static string TMImage(bool bTM)
        {
            if (bTM)
            {
                return "tm";
            }

            return string.Empty;
        }

        public static string RMImage(bool bRM)
        {
            if (bRM)
            {
                return "rm";
            }

            return string.Empty;
        }

        public static string SDImage(bool bSD)
        {
            if (bSD)
            {
                return "sd";
            }

            return string.Empty;
        }

        public static string ICImage(bool bIC)
        {
            if (bIC)
            {
                return "ic";
            }

            return string.Empty;
        }

        /// <summary>
        /// Only a positive connCount returns "on", so zero and negative counts both fall through to
        /// the status check. Example: connCount 3 with any status gives "on"; connCount 0 with
        /// Ready gives "rdy"; connCount 0 with any other status gives an empty string.
        /// </summary>
        public static string ConnStatusImage(int connCount, LastHostStatus lastHostStatus)
        {
            if (connCount > 0)
            {
                return "on";
            }
            else
            {
                if (lastHostStatus == LastHostStatus.Ready)
                {
                    return "rdy";
                }
            }

            return string.Empty;
        }

        public static string EncImage(bool bEnc)
        {
            if (bEnc)
            {
                return "enc";
            }

            return string.Empty;
        }

        public static string RevCImage(bool bRevC)
        {
            if (bRevC)
            {
                return "rev";
            }

            return string.Empty;
        }

        public static string RecImage(bool bRec)
        {
            if (bRec)
            {
                return "rec";
            }

            return string.Empty;
        }

        /// <summary>
        /// Follows ConnStatusImage branch for branch, so "on" pairs with "green" and "rdy" with
        /// "yellow"; unlike that method it never returns empty and falls back to "grey".
        /// </summary>
        public static string ConnStatusColor(int connCount, LastHostStatus lastHostStatus)
        {
            if (connCount > 0)
            {
                return "green";
            }
            else
            {
                if (lastHostStatus == LastHostStatus.Ready)
                {
                    return "yellow";
                }
            }

            return "grey";
        }
    }
}
