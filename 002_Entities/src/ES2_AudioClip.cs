/*
 * Stores an AudioClip as a property-count byte, its name, sample count, channel count and
 * frequency, then all samples as one float array, and rebuilds a new clip from those values when
 * reading.
 */
using UnityEngine;
using System.ComponentModel;

[EditorBrowsable(EditorBrowsableState.Never)]
public sealed class ES2_AudioClip : ES2Type
{
	public ES2_AudioClip() : base(typeof(AudioClip)){ key = 25; }
	
	public override void Write(object data, ES2Writer writer)
	{
		const int PROPERTIES = 5;

		var audioClip = (AudioClip)data;
		writer.writer.Write((byte)PROPERTIES);
		// The buffer holds samples times channels floats; for example, 44100 samples in 2 channels
		// gives 88200.
		var audioClipSamples = new float[audioClip.samples * audioClip.channels];
        audioClip.GetData(audioClipSamples, 0);

		writer.writer.Write(audioClip.name);
		writer.writer.Write(audioClip.samples);
		writer.writer.Write(audioClip.channels);
		writer.writer.Write(audioClip.frequency);
		writer.Write(audioClipSamples);
	}
	
	public override object Read(ES2Reader reader)
	{
		var properties = (int)reader.reader.ReadByte();
		AudioClip audioClip = null;
		var audioClipName = string.Empty;
		var audioClipSamples = 0;
		var audioClipChannles = 0;
		var audioClipFrequency = 0;

		// Values are taken by index. With fewer than five properties no clip is created and null
		// is returned, and if more are announced the loop stops at index 5.
		for(int i = 0; i < properties; i++)
		{
			switch(i)
			{
				case 0: audioClipName = reader.reader.ReadString(); break;
				case 1: audioClipSamples = reader.reader.ReadInt32(); break;
				case 2: audioClipChannles = reader.reader.ReadInt32(); break;
				case 3: audioClipFrequency = reader.reader.ReadInt32(); break;
				case 4: 
					audioClip = AudioClip.Create(audioClipName, audioClipSamples, audioClipChannles, audioClipFrequency, false, false); 
					audioClip.SetData(reader.ReadArray<float>(new ES2_float()), 0);
					break;
				default: return audioClip;
			}
		}
        
		return audioClip;
	}
}
