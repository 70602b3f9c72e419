using System;
using System.Collections.Generic;

using static Quaravel.API.Types;

namespace Quaravel.API
{
	/**
	 * We need different Plugins for interfacing with audio and encdec.
	 * Because audio library is initialized at different times and
	 * contain multiple drivers.
	 * 
	 */

	public interface AudioPlugin:
		Plugin
	{
		//Returns free formats for playback and recording
		List<AudioStreamFormat> enumeratePlaybackFormats();
		/// <summary>
		/// Record formats are listed apart from playback formats, so a driver may support different
		/// formats for each direction.
		/// </summary>
		List<AudioStreamFormat> enumerateRecordFormats();
		List<AudioDevice> enumeratePlaybackDevices();
		List<AudioDevice> enumerateRecordDevices();

		/// <summary>
		/// owner is a native window handle passed as IntPtr; the specs and devices should come from
		/// the enumerate methods above.
		/// </summary>
		void initDevices(IntPtr owner, AudioSpec playback_spec, AudioSpec record_spec, AudioDevice playdev, AudioDevice recdev);
		void shutdownDevices();

		//Early init, use this to switch frequencies (for encoding/decoding).
		void resetFrequency(int frequency);

		//Start/stop the devices
		bool play();
		bool record();
		void stopPlayback();
		void stopRecord();

        //Buffer lengths in ms (or however audio plugin wants)
        int getPlayBufferlen();
        int getRecordBufferlen();

		/// <summary>
		/// Both take a buffer and a byte count; callers should keep len within data.Length.
		/// </summary>
		int outputData(Byte[] data, int len);
		int inputData(Byte[] data, int len);
	}

}
