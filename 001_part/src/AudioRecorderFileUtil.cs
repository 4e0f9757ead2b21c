using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

//////////////////////////////////////////////////////////////////////
// Audio Recorder File Util: a recorded AudioClip as a 16-bit PCM WAV
//////////////////////////////////////////////////////////////////////

public static class AudioRecorderFileUtil
{
	private const int headerSize = 44;

	// A new file with room for the header, which ConvertAndWrite fills in at the end.
	public static FileStream CreateEmpty(string filepath)
	{
		FileStream fileStream = new FileStream(filepath, FileMode.Create);
		fileStream.Write(new byte[headerSize], 0, headerSize);
		return fileStream;
	}

	// Writes all of it before the first yield, so the caller may close the stream as soon as the
	// coroutine has started.
	public static IEnumerator ConvertAndWrite(FileStream fileStream, AudioClip clip)
	{
		float[] samples = new float[clip.samples * clip.channels];
		clip.GetData(samples, 0);

		byte[] data = new byte[samples.Length * 2];
		for (int i = 0; i < samples.Length; i++)
		{
			short value = (short)(Mathf.Clamp(samples[i], -1f, 1f) * short.MaxValue);
			BitConverter.GetBytes(value).CopyTo(data, i * 2);
		}
		fileStream.Write(data, 0, data.Length);
		WriteHeader(fileStream, clip.frequency, clip.channels, data.Length);
		fileStream.Flush();
		yield break;
	}

	private static void WriteHeader(FileStream fileStream, int frequency, int channels, int dataLength)
	{
		fileStream.Seek(0, SeekOrigin.Begin);
		BinaryWriter writer = new BinaryWriter(fileStream, Encoding.ASCII, true);
		writer.Write(Encoding.ASCII.GetBytes("RIFF"));
		writer.Write(headerSize - 8 + dataLength);
		writer.Write(Encoding.ASCII.GetBytes("WAVE"));
		writer.Write(Encoding.ASCII.GetBytes("fmt "));
		writer.Write(16);
		writer.Write((short)1);
		writer.Write((short)channels);
		writer.Write(frequency);
		writer.Write(frequency * channels * 2);
		writer.Write((short)(channels * 2));
		writer.Write((short)16);
		writer.Write(Encoding.ASCII.GetBytes("data"));
		writer.Write(dataLength);
		writer.Flush();
	}
}
