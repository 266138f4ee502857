/*
 * Computes the MD5 digest of a string as lowercase hex and checks it against a fixed digest built
 * from several static fragments. AACM5_VGG calls AACM5_GG and compares case-insensitively, so
 * either method can be used alone.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;
using System.IO;
using System.Windows.Forms;


namespace MelviDor
{
    internal static class AAM5_CL_RESOLVE
    {
        /// <summary>
        /// The target digest joins hashPart1 to hashPart5 in numeric order rather than declaration
        /// order.
        /// </summary>
        static string
            hashPart1 =   "76b7ec",
            decoyPart1 =  "sd834A",
            hashPart4 =   "725d47",
            decoyPart2 =  "eg6543a",
            hashPart5 =   "ead1588e",
            hashPart2 =   "f99b2c",
            decoyPart3 =  "bvw1128",
            hashPart3 =   "ba17d6";

        public static string AACM5_GG(string i)
        { 
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Encoding.Default varies by runtime and system, so non-ASCII input may hash
            // differently elsewhere.
            byte[] inputBytes = System.Text.Encoding.Default.GetBytes(i);
            byte[] hash = md5.ComputeHash(inputBytes);       
            StringBuilder sb = new StringBuilder();
            
            for (int index = 0; index < hash.Length; index++)
            {             
                // Two hex digits per byte give 32 characters for the 16-byte digest; byte 10
                // becomes "0a".
                sb.Append(hash[index].ToString("x2", CultureInfo.CurrentCulture));          
            }
            
         return sb.ToString();
        }
        
        public static bool AACM5_VGG ( string i)
        {    
             string 
                 computed = AACM5_GG(i);
             // A match yields false, and any other input yields true.
             if (0 == StringComparer.OrdinalIgnoreCase.Compare(computed,
              hashPart1 + hashPart2 + hashPart3 + hashPart4 + hashPart5
             ))
             {      
                return false;   
             }
             else
             {
                return true;
             }
         }        
    }

}
