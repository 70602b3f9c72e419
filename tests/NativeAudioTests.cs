/*
 * Drives the native audio helpers through Codec and Filter on blocks of 160 samples of 16-bit PCM
 * at 8000 Hz, built from sine functions or seeded random noise. The first test checks the level
 * functions: mixing and subtracting undo each other, volume scaling, clipping and zeroing. The
 * second checks the energy ratio of the low-pass filter, that denoising at least halves the
 * average amplitude of noise, and that echo cancellation changes its input; denoise and echo
 * cancellation each keep native state between their init and exit calls.
 */
using System;
using System.Linq;
using Quaravel.Tools;
using Xunit;

namespace Quaravel.Tests
{
    /// <summary>Codec and Filter through the native libsvclient (stubs/libsvclient): 16-bit PCM streams.</summary>
    public class NativeAudioTests
    {
        const int Rate = 8000, Samples = 160, Bytes = Samples * 2;

        /// <summary>
        /// Each value is cast to short and written with BitConverter, so the samples are in the
        /// machine's byte order.
        /// </summary>
        static byte[] Pcm(Func<int, double> f) =>
            Enumerable.Range(0, Samples).SelectMany(i => BitConverter.GetBytes((short)f(i))).ToArray();

        /// <summary>
        /// offset continues the phase, so blocks with offsets 0, 160, 320 and so on join into one
        /// unbroken sine.
        /// </summary>
        static byte[] Sine(double hz, double amp, int offset = 0) => Pcm(i => amp * Math.Sin(2 * Math.PI * hz * (i + offset) / Rate));

        [Fact]
        public void LevelFunctionsWorkOnTheSamples()
        {
            byte[] a = Sine(440, 8000), b = Sine(300, 4000), first = (byte[])a.Clone();
            Codec.mix(a, b, Bytes);
            Assert.NotEqual(first, a);
            Codec.subtract(a, b, Bytes);
            Assert.Equal(first, a);

            float avg = Codec.get_average_amp(a, Bytes);
            Codec.adjust_volume(a, 0.5f, Bytes);
            // Half the volume must give half the average amplitude within 0.1; the +6 dB step that
            // follows must bring it back near the start, within 0.2.
            Assert.InRange(Codec.get_average_amp(a, Bytes), avg / 2 - 0.1, avg / 2 + 0.1);
            Codec.adjust_volume_db(a, 6, Bytes);
            Assert.InRange(Codec.get_average_amp(a, Bytes), avg - 0.2, avg + 0.2);

            byte[] full = Pcm(i => i == 3 ? short.MinValue : 100);
            Assert.InRange(Codec.get_maximum_amp(full, Bytes), 99.9, 100);
            // Times 4 turns 100 into 400, while -32768 cannot grow and stays at short.MinValue;
            // sample 3 sits at byte offset 6.
            Codec.adjust_volume(full, 4, Bytes); // clipped, not wrapped
            Assert.Equal(short.MinValue, BitConverter.ToInt16(full, 6));
            Assert.Equal(400, BitConverter.ToInt16(full, 0));
            Codec.zero_signal(full, Bytes);
            Assert.Equal(0, Codec.get_maximum_amp(full, Bytes));

            double t = Codec.get_time();
            Assert.True(t > 0 && Codec.get_time() >= t);
        }

        [Fact]
        public void LowPassFilterCutsFastSineAndSpeexChangesNoisyBuffers()
        {
            float Filtered(double hz)
            {
                long f = Filter.filter_create();
                // Cutoff at 300 Hz: a 100 Hz sine should keep about all its energy, a 3000 Hz sine
                // almost none.
                Filter.filter_update(f, 300, 0.707f, 1, Rate);
                float[] input = new float[Samples], output = new float[Samples];
                for (int n = 0; n < 4; n++) // settled after the first blocks
                {
                    Filter.filter_toFloat(Sine(hz, 16000, n * Samples), input, Samples);
                    Filter.filter_process(f, input, output, 1, Samples);
                }
                Filter.filter_delete(f);
                byte[] back = new byte[Bytes];
                // The last input block converted back to bytes must equal the PCM it came from, so
                // the float conversion is lossless for these samples.
                Filter.filter_toInt(input, back, Samples);
                Assert.Equal(Sine(hz, 16000, 3 * Samples), back);
                // Ratio of output energy to input energy, taken on the last block only, after the
                // filter has settled.
                return Codec.signal_get_energy(output, Samples) / Codec.signal_get_energy(input, Samples);
            }
            Assert.InRange(Filtered(100), 0.8, 1.2);
            Assert.InRange(Filtered(3000), 0, 0.01);

            Random r = new Random(1);
            byte[] noise = null, copy = null;
            Codec.init_denoise(Bytes, Rate);
            for (int n = 0; n < 100; n++) // the noise estimate settles over the first packages
            {
                // Noise lies in -3000..2999; only the last block is compared with the copy taken
                // before denoise.
                noise = Pcm(i => r.Next(-3000, 3000));
                copy = (byte[])noise.Clone();
                Codec.denoise(noise);
            }
            Codec.exit_denoise();
            Assert.True(Codec.get_average_amp(noise, Bytes) < Codec.get_average_amp(copy, Bytes) / 2);

            Codec.init_echocancellation(4, Bytes, Rate);
            byte[] output = new byte[Bytes];
            for (int n = 0; n < 20; n++)
            {
                // recorded is the played noise plus a 440 Hz tone; the test then only checks that
                // the last output differs from the last recorded block.
                byte[] played = Pcm(i => r.Next(-8000, 8000)), recorded = (byte[])played.Clone();
                Codec.mix(recorded, Sine(440, 2000, n * Samples), Bytes);
                Codec.echo_cancel(played, recorded, output);
                copy = recorded;
            }
            Codec.exit_echocancellation();
            Assert.NotEqual(copy, output);
        }
    }
}
