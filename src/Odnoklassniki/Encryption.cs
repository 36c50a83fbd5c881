using System.Security.Cryptography;
using System.Text;

namespace Odnoklassniki
{
	/// <summary>
	/// Hashes for the OK.ru request signatures.
	/// </summary>
	public static class Encryption
	{
		/// <summary>
		/// MD5 of the UTF-8 text as lower-case hex, as OK.ru signatures are written.
		/// </summary>
		public static string Md5string(string text)
		{
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
