/*
 * Stands in for the product's native server library libsvserver, which cannot be had.
 * It holds only what QuaravelTools imports with [DllImport("libsvserver")]:
 *  - package_*: a package as QuaravelTools' managed Package / AudioPackage lay it out. The frame is
 *    1 byte type, Int16 little-endian payload length, payload; the audio payload is run number
 *    (Int32 at 0), source (Int32 at 4), codec (4 bytes at 8), quality (byte at 12), destination
 *    count (byte at 13), per destination an Int32 id and a type byte (5 bytes from 14), then the
 *    audio data.
 *  - pproc_*: splits a TCP byte stream into those packages, keeping a partial frame until the
 *    rest of it arrives.
 *  - crypt_aes_*: AES as aes.h has it (shared with stubs/libsvclient).
 *    package_encrypt keeps the plain payload and sends an encrypted copy until
 *    package_clearEncrypted, so one package can be relayed under several keys.
 * Handles (C# ulong) are pointers.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "aes.h"

typedef struct {
	uint32_t type, len, cap;
	uint8_t *data;        /* plain payload */
	uint8_t *enc;         /* encrypted payload, valid while encrypted != 0 */
	uint32_t enclen;
	int encrypted;
} package;

typedef struct {
	uint8_t *buf;
	uint32_t len, cap;
} pproc;

/* ---- packages ---- */

/* makes the payload at least n bytes long, new bytes zero */
static void room(package *p, uint32_t n)
{
	if (n > p->cap) {
		p->data = realloc(p->data, n);
		p->cap = n;
	}
	if (n > p->len) {
		memset(p->data + p->len, 0, n - p->len);
		p->len = n;
	}
}

static package *package_new(uint32_t type, const uint8_t *data, uint32_t len)
{
	package *p = calloc(1, sizeof(package));
	p->type = type;
	room(p, len);
	if (data)
		memcpy(p->data, data, len);
	return p;
}

void package_encrypt(package *p, aes *crypt)
{
	if (p->encrypted)
		return;
	p->enc = realloc(p->enc, p->len + 16);
	int32_t n = aes_run(crypt, 1, p->data, p->enc, (int32_t)p->len);
	p->enclen = n < 0 ? 0 : (uint32_t)n;
	p->encrypted = 1;
}

void package_decrypt(package *p, aes *crypt)
{
	uint8_t *plain = malloc(p->len + 1);
	int32_t n = aes_run(crypt, 0, p->data, plain, (int32_t)p->len);
	free(p->data);
	p->data = plain;
	p->cap = p->len + 1;
	p->len = n < 0 ? 0 : (uint32_t)n;
	p->encrypted = 0;
}

void package_clearEncrypted(package *p) { p->encrypted = 0; }

void package_setData(package *p, const uint8_t *data, uint32_t length)
{
	p->len = 0;
	room(p, length);
	memcpy(p->data, data, length);
	p->encrypted = 0;
}

/* length in: the room in data (0: unknown); out: the bytes copied */
void package_getData(package *p, uint8_t *data, uint32_t *length)
{
	uint32_t n = (*length && *length < p->len) ? *length : p->len;
	memcpy(data, p->data, n);
	*length = n;
}

/* the payload length a frame carries: the encrypted one while encrypted */
uint32_t package_getLength(package *p) { return p->encrypted ? p->enclen : p->len; }

void package_setLength(package *p, uint32_t length)
{
	if (length > p->len)
		room(p, length);
	p->len = length;
}

uint32_t package_getType(package *p) { return p->type; }

void package_setType(package *p, uint32_t t) { p->type = t; }

/* data needs room for package_getLength + 3 bytes; length out: the frame size */
void package_getFrame(package *p, uint8_t *data, uint32_t *length)
{
	uint32_t n = package_getLength(p);
	data[0] = (uint8_t)p->type;
	data[1] = (uint8_t)n;
	data[2] = (uint8_t)(n >> 8);
	memcpy(data + 3, p->encrypted ? p->enc : p->data, n);
	*length = n + 3;
}

/* a frame of negative or more than len - 3 length leaves the package as it is */
void package_setFrame(package *p, const uint8_t *data, uint32_t len)
{
	if (len < 3)
		return;
	int16_t n = (int16_t)(data[1] | data[2] << 8);
	if (n < 0 || (uint32_t)n + 3 > len)
		return;
	p->type = data[0];
	package_setData(p, data + 3, (uint32_t)n);
}

static void put32(package *p, uint32_t off, uint32_t v)
{
	room(p, off + 4);
	p->data[off] = (uint8_t)v;
	p->data[off + 1] = (uint8_t)(v >> 8);
	p->data[off + 2] = (uint8_t)(v >> 16);
	p->data[off + 3] = (uint8_t)(v >> 24);
}

static uint32_t get32(package *p, uint32_t off)
{
	if (off + 4 > p->len)
		return 0;
	return p->data[off] | p->data[off + 1] << 8 | p->data[off + 2] << 16 | (uint32_t)p->data[off + 3] << 24;
}

static void put8(package *p, uint32_t off, uint32_t v)
{
	room(p, off + 1);
	p->data[off] = (uint8_t)v;
}

static uint32_t get8(package *p, uint32_t off) { return off < p->len ? p->data[off] : 0; }

void package_setAudioRunNumber(package *p, uint32_t nr) { put32(p, 0, nr); }
void package_setAudioSource(package *p, uint32_t id) { put32(p, 4, id); }
void package_setAudioCodec(package *p, uint32_t id) { put32(p, 8, id); }
void package_setAudioQuality(package *p, uint32_t q) { put8(p, 12, q); }
void package_setAudioDestCount(package *p, uint32_t count) { put8(p, 13, count); }
void package_setAudioDest(package *p, uint32_t index, uint32_t id) { put32(p, 14 + 5 * index, id); }
void package_setAudioDestType(package *p, uint32_t index, uint32_t t) { put8(p, 18 + 5 * index, t); }

uint32_t package_getAudioRunNumber(package *p) { return get32(p, 0); }
uint32_t package_getAudioSource(package *p) { return get32(p, 4); }
uint32_t package_getAudioCodec(package *p) { return get32(p, 8); }
uint32_t package_getAudioQuality(package *p) { return get8(p, 12); }
uint32_t package_getAudioDestCount(package *p) { return get8(p, 13); }
uint32_t package_getAudioDest(package *p, uint32_t index) { return get32(p, 14 + 5 * index); }
uint32_t package_getAudioDestType(package *p, uint32_t index) { return get8(p, 18 + 5 * index); }

/* the audio data follows the destinations and ends the payload */
void package_setAudioData(package *p, const uint8_t *data, uint32_t len)
{
	uint32_t off = 14 + 5 * package_getAudioDestCount(p);
	room(p, off + len);
	memcpy(p->data + off, data, len);
	p->len = off + len;
}

/* data needs room for the audio data; returns its length */
uint32_t package_getAudioData(package *p, uint8_t *data)
{
	uint32_t off = 14 + 5 * package_getAudioDestCount(p);
	if (off >= p->len)
		return 0;
	memcpy(data, p->data + off, p->len - off);
	return p->len - off;
}

/* ---- package processor ---- */

pproc *pproc_create(void) { return calloc(1, sizeof(pproc)); }

void pproc_delete(pproc *pp)
{
	free(pp->buf);
	free(pp);
}

void pproc_incoming(pproc *pp, const uint8_t *incoming, uint32_t length)
{
	if (pp->len + length > pp->cap) {
		pp->cap = pp->len + length;
		pp->buf = realloc(pp->buf, pp->cap);
	}
	memcpy(pp->buf + pp->len, incoming, length);
	pp->len += length;
}

/* the next whole package, or 0; a negative length can't be resynchronised: the stream is dropped */
package *pproc_nextPackage(pproc *pp)
{
	if (pp->len < 3)
		return NULL;
	int16_t n = (int16_t)(pp->buf[1] | pp->buf[2] << 8);
	if (n < 0) {
		pp->len = 0;
		return NULL;
	}
	uint32_t size = (uint32_t)n + 3;
	if (size > pp->len)
		return NULL;
	package *p = package_new(pp->buf[0], pp->buf + 3, (uint32_t)n);
	memmove(pp->buf, pp->buf + size, pp->len - size);
	pp->len -= size;
	return p;
}

void pproc_freePackage(pproc *pp, package *p)
{
	if (!p)
		return;
	free(p->data);
	free(p->enc);
	free(p);
}

package *pproc_allocPackage(pproc *pp, uint32_t length) { return package_new(0, NULL, length); }
