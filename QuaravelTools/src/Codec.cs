using System.Runtime.InteropServices;

namespace Quaravel.Tools
{
	/// <summary>
	/// Provides some basic and special audio encoding functions via the VC library.
	/// Some functions are provided for windows/linux, others are for linux only.
	/// </summary>
	public class Codec
	{
		/// <summary>
		/// Initialize the denoise function by providing the expected length of the packages of the running codec as well as the desired samplerate
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void init_denoise(int datalen, int samplerate);

		/// <summary>
		/// Close the denosie function and delete all references
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void exit_denoise();

		/// <summary>
		/// Denoises a package from noises by using a filter and reducing the amplitude for long noise sequences
		/// </summary>
		/// <param name="data">the audio package</param>
		[DllImport("libsvclient")]
		public static extern void denoise(byte[] data);

		/// <summary>
		/// Initialize the echocancellation function by providing the desired buffer length (amount of packages to sync), the expected length of the audio packages and the desired sample rate
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void init_echocancellation(int echolen, int datalen, int samplerate);

		/// <summary>
		/// Close the echocancellation and delete all references
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void exit_echocancellation();

		/// <summary>
		/// Provide an echo and one received package to correct the timing for the buffer cancellation 
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void echo_cancel(byte[] echo, byte[] data_in, byte[] data_out);

		/// <summary>
		/// Get the amplitude energy of the package
		/// </summary>
		[DllImport("libsvclient")]
		public static extern float signal_get_energy(float[] stream, int len);

		/// <summary>
		/// Fill the package with zeros artificially
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void zero_signal(byte[] stream, int len);

		/// <summary>
		/// Unused function (for echo cancellation)
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void mix(byte[] stream1, byte[] stream2, int len);

		/// <summary>
		/// Substract one package from another (for echo cancellation)
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void subtract(byte[] stream1, byte[] stream2, int len);

		/// <summary>
		/// Adjust volume as stored in gain for calculating own alsa mixer values
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void adjust_volume_db(byte[] stream, int db, int len);

		/// <summary>
		/// Adjust the volume by a factor
		/// </summary>
		[DllImport("libsvclient")]
		public static extern void adjust_volume(byte[] stream, float factor, int len);

		/// <summary>
		/// Get the average amplitude of the package
		/// </summary>
		[DllImport("libsvclient")]
		public static extern float get_average_amp(byte[] stream, int len);

		/// <summary>
		/// Get the maximum amplitude of the package, that is the closes value to 100 within this package
		/// </summary>
		[DllImport("libsvclient")]
		public static extern float get_maximum_amp(byte[] stream, int len);

		/// <summary>
		/// Get current time since machine start in seconds (used for normalizing audio devices)
		/// </summary>
		[DllImport("libsvclient")]
		public static extern double get_time();


	}
}
