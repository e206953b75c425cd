/*
 * Computes MD5 digests as 32-character uppercase hex strings, either of a string or of a file's
 * text.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AcaPreparer
{
	public static class Hash
	{
		public static string CreateMD5(System.Uri filePath)
		{
			// The file is read as text, not raw bytes, and then hashed through the string
			// overload.
			return CreateMD5(File.ReadAllText(filePath.LocalPath));
		}

		// INPUT: string
		// OUTPUT: hexadecimal string
		public static string CreateMD5(string data)
		{
			using (MD5 md5Hash = MD5.Create())
			{
				// Encodes as ASCII, so each character outside ASCII becomes '?' before hashing.
				byte[] inputBytes = Encoding.ASCII.GetBytes(data);
				byte[] hash = md5Hash.ComputeHash(inputBytes);
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hash.Length; i++)
				{
					sb.Append(hash[i].ToString("X2"));
				}
				return sb.ToString();
			}
		}
	}
}
