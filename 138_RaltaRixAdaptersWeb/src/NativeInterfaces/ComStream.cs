using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RaltaRix.Adapters.Web.NativeInterfaces
{
	/// <summary>
	/// A .NET <see cref="Stream"/> over a COM <see cref="IStream"/> (the stream a document saves its source to).
	/// Disposing it releases the COM stream.
	/// </summary>
	public class ComStream : Stream
	{
		private IStream mStream;

		public ComStream(IStream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			mStream = stream;
		}

		public override bool CanRead { get { return mStream != null; } }
		public override bool CanSeek { get { return mStream != null; } }
		public override bool CanWrite { get { return mStream != null; } }

		public override long Length
		{
			get
			{
				System.Runtime.InteropServices.ComTypes.STATSTG stat;
				Verify().Stat(out stat, 1 /* STATFLAG_NONAME */);
				return stat.cbSize;
			}
		}

		public override long Position
		{
			get { return Seek(0, SeekOrigin.Current); }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			byte[] data = offset == 0 ? buffer : new byte[count];
			IntPtr read = Marshal.AllocCoTaskMem(sizeof(int));
			try
			{
				Verify().Read(data, count, read);
				int n = Marshal.ReadInt32(read);
				if (offset != 0)
					Array.Copy(data, 0, buffer, offset, n);
				return n;
			}
			finally
			{
				Marshal.FreeCoTaskMem(read);
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			byte[] data = buffer;
			if (offset != 0)
			{
				data = new byte[count];
				Array.Copy(buffer, offset, data, 0, count);
			}
			Verify().Write(data, count, IntPtr.Zero);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			IntPtr position = Marshal.AllocCoTaskMem(sizeof(long));
			try
			{
				Verify().Seek(offset, (int)origin, position);
				return Marshal.ReadInt64(position);
			}
			finally
			{
				Marshal.FreeCoTaskMem(position);
			}
		}

		public override void SetLength(long value)
		{
			Verify().SetSize(value);
		}

		public override void Flush()
		{
			Verify().Commit(0 /* STGC_DEFAULT */);
		}

		protected override void Dispose(bool disposing)
		{
			if (mStream != null && Marshal.IsComObject(mStream))
				Marshal.ReleaseComObject(mStream);
			mStream = null;
			base.Dispose(disposing);
		}

		private IStream Verify()
		{
			if (mStream == null)
				throw new ObjectDisposedException(GetType().Name);
			return mStream;
		}
	}
}
