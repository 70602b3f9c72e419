using System;
using System.Collections.Generic;

using static Quaravel.API.Types;

namespace Quaravel.API
{
	public interface CodecPlugin:
		Plugin
	{
		/// <summary>
		/// Settings from here are what initEncoder and codecAudioEncode accept.
		/// </summary>
		List<CodecSetting> enumerateSettings();
		string getCodecID();
		string getCodecName();

		//codec code init
		void initCodec();
		//codec code exit
		void exitCodec();

		//Return block size/frame size
		int getFramesize();

		//This returns an "audio instance".
		//The returned long is passed to the encode/decode functions - they take only this long and the data to encode...
		long initEncoder(CodecSetting quality);
		/// <summary>
		/// Each instance from initEncoder needs a matching exitEncoder call with the same long.
		/// </summary>
		void exitEncoder(long instance);
		/// <summary>
		/// Encodes in place inside data and returns an int, presumably the used length.
		/// </summary>
		int encode(long instance, Byte[] data);

		//This returns a new decoder and its identifying "instance id".
		//This gets passed to the decode routine.
		long initDecoder();
		void exitDecoder(long instance);
		/// <summary>
		/// Returns the CodecSetting the data was encoded with, so the decoder does not need it in
		/// advance.
		/// </summary>
		CodecSetting decode(long instance, Byte[] data, int len);
	}
}
