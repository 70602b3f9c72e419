/*
 * Stands in for the product's native voice-client library libsvclient, which cannot be had.
 * It holds only what QuaravelTools imports with [DllImport("libsvclient")]:
 *  - Codec: denoise and echo cancellation handed on to SpeexDSP (its preprocessor and its echo
 *    canceller), and the level functions in plain C.
 *  - Filter: one second-order (biquad) low- or high-pass filter per handle.
 *  - EncryptionAES (crypt_aes_*): AES as ../libsvserver/aes.h has it.
 * Samples: the byte[] streams hold 16-bit signed little-endian mono PCM (read in the host's order,
 * little-endian on the machines Mono runs here). A `len` beside a byte[]
 * stream counts bytes (two a sample); a `len` beside a float[] counts floats (one a sample);
 * filter_toFloat/filter_toInt count samples. init_denoise's and init_echocancellation's datalen is
 * the byte length of one package, which denoise and echo_cancel then take. Amplitudes are in percent
 * of full scale (32767). Handles (C# long) are pointers.
 */
#include <math.h>
#include <time.h>
#include <speex/speex_preprocess.h>
#include <speex/speex_echo.h>
#include "../libsvserver/aes.h"

typedef int16_t sample;

static sample clip(float v) { return v > 32767.f ? 32767 : v < -32768.f ? -32768 : (sample)lrintf(v); }

/* ---- denoise and echo cancellation (one state each, as the calls take no handle) ---- */

static SpeexPreprocessState *den;
static SpeexEchoState *echo;

void exit_denoise(void)
{
	if (den)
		speex_preprocess_state_destroy(den);
	den = NULL;
}

void init_denoise(int32_t datalen, int32_t samplerate)
{
	int on = 1;
	exit_denoise();
	den = speex_preprocess_state_init(datalen / 2, samplerate);
	speex_preprocess_ctl(den, SPEEX_PREPROCESS_SET_DENOISE, &on);
}

/* data: one package of the initialised length */
void denoise(uint8_t *data)
{
	if (den)
		speex_preprocess_run(den, (spx_int16_t *)data);
}

void exit_echocancellation(void)
{
	if (echo)
		speex_echo_state_destroy(echo);
	echo = NULL;
}

/* echolen: packages the canceller's filter spans */
void init_echocancellation(int32_t echolen, int32_t datalen, int32_t samplerate)
{
	exit_echocancellation();
	echo = speex_echo_state_init(datalen / 2, echolen * datalen / 2);
	speex_echo_ctl(echo, SPEEX_ECHO_SET_SAMPLING_RATE, &samplerate);
}

/* echo: the package played; data_in: the package recorded; data_out: data_in less the echo */
void echo_cancel(const uint8_t *echo_data, const uint8_t *data_in, uint8_t *data_out)
{
	if (echo)
		speex_echo_cancellation(echo, (const spx_int16_t *)data_in, (const spx_int16_t *)echo_data, (spx_int16_t *)data_out);
}

/* ---- levels ---- */

/* mean of the squares */
float signal_get_energy(const float *stream, int32_t len)
{
	double e = 0;
	for (int32_t i = 0; i < len; i++)
		e += (double)stream[i] * stream[i];
	return len > 0 ? (float)(e / len) : 0.f;
}

void zero_signal(uint8_t *stream, int32_t len) { memset(stream, 0, len); }

/* stream1 += stream2 */
void mix(uint8_t *stream1, const uint8_t *stream2, int32_t len)
{
	sample *a = (sample *)stream1;
	const sample *b = (const sample *)stream2;
	for (int32_t i = 0; i < len / 2; i++)
		a[i] = clip((float)a[i] + b[i]);
}

/* stream1 -= stream2 */
void subtract(uint8_t *stream1, const uint8_t *stream2, int32_t len)
{
	sample *a = (sample *)stream1;
	const sample *b = (const sample *)stream2;
	for (int32_t i = 0; i < len / 2; i++)
		a[i] = clip((float)a[i] - b[i]);
}

void adjust_volume(uint8_t *stream, float factor, int32_t len)
{
	sample *s = (sample *)stream;
	for (int32_t i = 0; i < len / 2; i++)
		s[i] = clip(s[i] * factor);
}

void adjust_volume_db(uint8_t *stream, int32_t db, int32_t len) { adjust_volume(stream, powf(10.f, db / 20.f), len); }

static float amp(sample s)
{
	float a = fabsf((float)s) * 100.f / 32767.f;
	return a > 100.f ? 100.f : a;
}

float get_average_amp(const uint8_t *stream, int32_t len)
{
	const sample *s = (const sample *)stream;
	double sum = 0;
	for (int32_t i = 0; i < len / 2; i++)
		sum += amp(s[i]);
	return len >= 2 ? (float)(sum / (len / 2)) : 0.f;
}

float get_maximum_amp(const uint8_t *stream, int32_t len)
{
	const sample *s = (const sample *)stream;
	float m = 0;
	for (int32_t i = 0; i < len / 2; i++)
		if (amp(s[i]) > m)
			m = amp(s[i]);
	return m;
}

/* seconds since machine start */
double get_time(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

/* ---- filter: a biquad, coefficients after the common audio-EQ cookbook formulas ---- */

typedef struct {
	float b0, b1, b2, a1, a2;   /* normalised by a0 */
	float x1, x2, y1, y2;       /* the last two inputs and outputs */
} filter;

filter *filter_create(void)
{
	filter *f = calloc(1, sizeof(filter));
	f->b0 = 1;                  /* passes everything until filter_update */
	return f;
}

void filter_delete(filter *f) { free(f); }

/* freq: the corner frequency in Hz; lowpass: 1 low-pass, 0 high-pass */
void filter_update(filter *fs, float freq, float q, int32_t lowpass, int32_t samplerate)
{
	double w = 2 * M_PI * freq / samplerate, c = cos(w), alpha = sin(w) / (2 * q), a0 = 1 + alpha;
	double k = lowpass ? 1 - c : 1 + c;
	fs->b0 = fs->b2 = (float)(k / 2 / a0);
	fs->b1 = (float)((lowpass ? k : -k) / a0);
	fs->a1 = (float)(-2 * c / a0);
	fs->a2 = (float)((1 - alpha) / a0);
}

/* output = result_factor * filtered input; the state carries on into the next call */
void filter_process(filter *fs, const float *input, float *output, float result_factor, int32_t len)
{
	for (int32_t i = 0; i < len; i++) {
		float x = input[i];
		float y = fs->b0 * x + fs->b1 * fs->x1 + fs->b2 * fs->x2 - fs->a1 * fs->y1 - fs->a2 * fs->y2;
		fs->x2 = fs->x1;
		fs->x1 = x;
		fs->y2 = fs->y1;
		fs->y1 = y;
		output[i] = y * result_factor;
	}
}

/* samples to floats in [-1, 1) */
void filter_toFloat(const uint8_t *data, float *output, int32_t len)
{
	const sample *s = (const sample *)data;
	for (int32_t i = 0; i < len; i++)
		output[i] = s[i] / 32768.f;
}

void filter_toInt(const float *data, uint8_t *output, int32_t len)
{
	sample *s = (sample *)output;
	for (int32_t i = 0; i < len; i++)
		s[i] = clip(data[i] * 32768.f);
}
