using System;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

/// <summary>
///  Common functions used in various parts of the program.
/// </summary>
class Utils
{
    private Utils() { }

	/// <summary>
	/// Returns a string containing random characters in the A-Z0-9 range.
	/// </summary>
    /// <param name="length">The amount of characters you want in your string.</param>
    /// <returns>A string filled with random characters.</returns>
	public static string GenerateToken(int length)
	{
		string sPool	= "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		StringBuilder sb = new StringBuilder();
		char[] cPool	= sPool.ToCharArray();

		using (RandomNumberGenerator rGen = new RNGCryptoServiceProvider())
		{
			byte[] buf = new byte[4];
			for(int lp=0; lp < length; lp++)
			{
				rGen.GetBytes(buf);
				// Each character takes a fresh 4-byte random draw, reduced modulo the 36-symbol
				// pool to an index from 0 to 35. A length of zero or less returns an empty string.
				sb.Append(cPool[BitConverter.ToUInt32(buf, 0) % (uint)sPool.Length]);
			}
		}
	
		return(sb.ToString());
	}

	/// <summary>
	/// Returns an MD5 hash in Hex format
	/// </summary>
    /// <param name="src">The string you want hashed.</param>
    /// <returns>A string containing the MD5 hash version of the passed one.</returns>
	public static string MD5Hash2(string src)
	{
		// Convert our string to a byte array.
		System.Text.Encoder enc	= System.Text.Encoding.ASCII.GetEncoder();
		// ASCII gives one byte per character, so the buffer matches src's length; characters
		// outside ASCII are encoded as '?'. A null src throws here.
		byte[] mybytes			= new byte[src.Length];
		enc.GetBytes(src.ToCharArray(),0,src.Length,mybytes,0,true);

		// Create our MD5 Hash and encode it in Hex.
		MD5 cryptHandler			= new MD5CryptoServiceProvider();
		byte[] hash				= cryptHandler.ComputeHash(mybytes);
		StringBuilder md5stuff	= new StringBuilder(1 + hash.Length);

		foreach(byte b in hash)
		{
			// "X2" writes two uppercase hex digits per byte, so the 16-byte MD5 digest becomes 32
			// characters; 0x0A becomes "0A".
			md5stuff.Append(b.ToString("X2"));
		}

		return(md5stuff.ToString());
	}

    /// <summary>
    /// If there is another copy of the current exe file on the system this method will return
    /// its Process object handle; otherwise it will return a null reference.
    /// </summary>
    /// <returns>A Process object handle to other instances of the processes same executable file.</returns>
    public static Process RunningInstance()
    {
      Process current = Process.GetCurrentProcess();
      Process[] processes = Process.GetProcessesByName(current.ProcessName);

      //Loop through the running processes in with the same name 
      foreach(Process process in processes) 
      { 
        //Ignore the current process 
		if (process.Id != current.Id)
		{
          // Make sure that the process is running from the exe file. 
          if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == process.MainModule.FileName)
			{
				// Only the first other match is returned.
				return(process);   //Return the other process instance. 
			}
        }     } 

      //No other instance was found, return null. 
      return null;
    }
}
