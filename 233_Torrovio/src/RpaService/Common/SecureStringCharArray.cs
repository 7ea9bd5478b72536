/*
 * Copies a SecureString's characters into a plain char array through an unmanaged BSTR, which is
 * zeroed and freed as soon as the copy is done; Dispose, also called by the finalizer, clears the
 * array.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torrovio.RpaService.Common
{
	public class SecureStringCharArray : IDisposable
	{
		char[] mChars;

		public char[] DecodedChars
		{
			get
			{
				return mChars;
			}
		}

		~SecureStringCharArray()
		{
			Dispose();
		}

		public SecureStringCharArray(SecureString secureString)
		{
			IntPtr bstr = IntPtr.Zero;
			try
			{
				bstr = Marshal.SecureStringToBSTR(secureString);
				mChars = new char[secureString.Length];
				short readChar = 1;
				int offset = 0;
				int i = 0;
				while (true)
				{
					// Reads one two-byte UTF-16 unit at a time and stops at the first zero unit.
					readChar = Marshal.ReadInt16(bstr, offset);
					if (readChar == 0)
						break;
					mChars[i] = (char)readChar;
					offset += 2;
					i++;
				}
			}
			finally
			{
				if (bstr != IntPtr.Zero)
					Marshal.ZeroFreeBSTR(bstr);
			}
		}

		public void Dispose()
		{
			if (mChars == null)
				return;
			Array.Clear(mChars, 0, mChars.Length);
		}
	}
}
