using System;
using System.Collections.Generic;

using System.Windows.Forms;

using static Quaravel.API.Types;

namespace Quaravel.API
{
	//Contains queryable methods for gui plugins...
	public interface ClientQuery
	{
		int queryVersionMajor();
		int queryVersionMinor();
		int queryVersionRevision();

		/// <summary>
		/// Sends a string; the receiving side gets it through a string incomingData method.
		/// </summary>
		void sendData(string data);

		List<Channel> getChannelList();
		Channel getCurrentChannel();
		List<Client> getClientsInChannel();
		List<Client> getClientList();
		Client getMyClient();
		Client getClient(int client_id);

		//Audio stuff
		bool soundSetup(int channels, int bits, int frequency);
		/// <summary>
		/// Sample and stream output take the same byte arrays, so the format follows the soundSetup
		/// parameters.
		/// </summary>
		void soundOutputSample(Byte[] data);
		void soundOutputStream(Byte[] data);
		/// <summary>
		/// Both cursors come back as out ints in a single call, so they are read together.
		/// </summary>
		void soundGetCursors(out int readcursor, out int playcursor);
		void soundStartStream(SoundPlaybackDelegate scd);
		void soundStopStream();
		void soundStartCapture(SoundCaptureDelegate scd);
		void soundStopCapture();
		float soundGetCapturePeak();

        //Encdec
        List<CodecSetting> codecGetList();
		/// <summary>
		/// Encoding needs a CodecSetting but decoding does not, since the quality travels with the
		/// data.
		/// </summary>
		Byte[] codecAudioEncode(Byte[] data, CodecSetting quality);
		Byte[] codecAudioDecode(Byte[] data);
		/// <summary>
		/// Frame size depends on the chosen setting, so size buffers from this rather than a fixed
		/// value.
		/// </summary>
		int codecGetFrameSize(CodecSetting quality);

		//Output a message in gui thread
		void error(string msg);
		void notice(string msg);

		//Handle an exception in gui thread
		void handleException(Exception ex, string source, bool show);

		//Translate ALL widgets in a form...
		void translateForm(Form f);
	}
}
