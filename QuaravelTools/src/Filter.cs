using System.Runtime.InteropServices;

namespace Quaravel.Tools
{
	/// <summary>
	/// Access to our filter class, which converts a byte array that holds compacted float values (resulting by dft filters) to float arrays.
	/// And access to applying filter functions to a float array and results again in float array.
	/// </summary>
	public class Filter
	{
		/// <summary>
		/// The returned handle is passed as fs to filter_update and filter_process, and as p to
		/// filter_delete.
		/// </summary>
		[DllImport("libsvclient")]
		public static extern long filter_create();

		[DllImport("libsvclient")]
		public static extern void filter_delete(long p);

		[DllImport("libsvclient")]
		public static extern void filter_update(long fs, float f, float q, int lowpass, int samplerate);

		[DllImport("libsvclient")]
		public static extern void filter_process(long fs, float[] input, float[] output, float result_factor, int len);

		[DllImport("libsvclient")]
		public static extern void filter_toFloat(byte[] data, float[] output, int len);

		[DllImport("libsvclient")]
		public static extern void filter_toInt(float[] data, byte[] output, int len);
	}
}
