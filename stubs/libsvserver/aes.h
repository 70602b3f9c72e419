/*
 * Part of the native stand-ins in stubs/ (libsvserver.c, ../libsvclient/libsvclient.c), which both
 * import crypt_aes_*: AES through OpenSSL's libcrypto, CBC with a zero IV for each call (frames
 * carry no IV) and PKCS#7 padding (EncryptionAES.encode sizes its output so), key of 128/192/256
 * bits. A handle is a pointer to an aes.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>

typedef struct {
	const EVP_CIPHER *cipher;
	uint8_t key[32];
} aes;

aes *crypt_aes_create(int32_t keylength, int32_t blocklength)
{
	aes *a = calloc(1, sizeof(aes));
	a->cipher = keylength == 256 ? EVP_aes_256_cbc() : keylength == 192 ? EVP_aes_192_cbc() : EVP_aes_128_cbc();
	return a;
}

void crypt_aes_destroy(aes *a) { free(a); }

void crypt_aes_setEncryptKey(aes *a, const uint8_t *key) { memcpy(a->key, key, EVP_CIPHER_key_length(a->cipher)); }

void crypt_aes_setDecryptKey(aes *a, const uint8_t *key) { memcpy(a->key, key, EVP_CIPHER_key_length(a->cipher)); }

/* returns the output length, -1 on failure (a wrong key usually fails the padding check) */
static int32_t aes_run(aes *a, int enc, const uint8_t *in, uint8_t *out, int32_t length)
{
	static const uint8_t iv[16];
	int n = 0, m = 0, ok;
	EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
	ok = EVP_CipherInit_ex(ctx, a->cipher, NULL, a->key, iv, enc)
		&& EVP_CipherUpdate(ctx, out, &n, in, length)
		&& EVP_CipherFinal_ex(ctx, out + n, &m);
	EVP_CIPHER_CTX_free(ctx);
	return ok ? n + m : -1;
}

int32_t crypt_aes_encrypt(aes *a, const uint8_t *in, uint8_t *out, int32_t length) { return aes_run(a, 1, in, out, length); }

int32_t crypt_aes_decrypt(aes *a, const uint8_t *in, uint8_t *out, int32_t length) { return aes_run(a, 0, in, out, length); }
