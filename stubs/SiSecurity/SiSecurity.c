/*
 * Stand-in for the native security library SiSecurity.dll that SecurityApi32 imports.
 * Built by .ci/run into libSiSecurity.so beside Core.dll, where Mono finds it for "SiSecurity.dll".
 * Only the entry points the project calls, with SecurityApi32's signatures, doing real work through
 * libcrypto: AES-128-GCM for data encryption (a wrong key fails the tag check), SHA-1 hashing,
 * random keys, and a mangling that encrypts with this library's own fixed key.
 * The keys it keeps for itself are files in the folder that SISECURITY_STORE names:
 *   ws_<scheme>.key  the current workstation key for URLs of that scheme (http, https, ...)
 *   passphrase       the encryption key passphrase
 * Return codes match SecurityApi.ESECRc: 0 success, 1 unknown error, 2 buffer too small,
 * 3 encrypt failed, 4 decrypt failed. An output length goes in as the capacity of its buffer,
 * which is never written past, and comes back as the length written.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/rand.h>
#include <openssl/sha.h>

#define SEC_SUCCESS 0
#define SEC_UNKNOWN_ERROR 1
#define SEC_ERROR_BUFFER_TOO_SMALL 2
#define SEC_ERROR_CRYPT_ENCRYPT 3
#define SEC_ERROR_CRYPT_DECRYPT 4

#define KEY_TYPE_AES128 11
#define IV_LEN 12
#define TAG_LEN 16
#define MAX_SESSIONS 64

static uint32_t sessionChallenge[MAX_SESSIONS + 1];
static int sessionReady[MAX_SESSIONS + 1];
static uint32_t sessionCount = 0;

static const unsigned char mangleKey[] = "SiSecurity stand-in obscure storage";

static int ValidSession(uint32_t id)
{
    return id >= 1 && id <= sessionCount && sessionReady[id];
}

/* Any key length gives a 128-bit AES key: the first 16 bytes of its SHA-256. */
static void DeriveKey(const unsigned char *key, uint32_t keyLen, unsigned char out[16])
{
    unsigned char digest[SHA256_DIGEST_LENGTH];
    SHA256(key, keyLen, digest);
    memcpy(out, digest, 16);
}

/* Output: IV (12) | cipher text | tag (16). */
static int Encrypt(const unsigned char *key, uint32_t keyLen, const unsigned char *data, uint32_t dataLen,
                   unsigned char *out, uint32_t *outLen)
{
    unsigned char aesKey[16];
    int len = 0, total = 0, ok;
    EVP_CIPHER_CTX *ctx;

    if (key == NULL || keyLen == 0 || out == NULL || outLen == NULL)
        return SEC_ERROR_CRYPT_ENCRYPT;
    if ((uint64_t)IV_LEN + dataLen + TAG_LEN > *outLen)
        return SEC_ERROR_BUFFER_TOO_SMALL;
    DeriveKey(key, keyLen, aesKey);
    if (RAND_bytes(out, IV_LEN) != 1)
        return SEC_ERROR_CRYPT_ENCRYPT;
    ctx = EVP_CIPHER_CTX_new();
    ok = EVP_EncryptInit_ex(ctx, EVP_aes_128_gcm(), NULL, aesKey, out) == 1
      && EVP_EncryptUpdate(ctx, out + IV_LEN, &len, data, (int)dataLen) == 1;
    total = len;
    ok = ok && EVP_EncryptFinal_ex(ctx, out + IV_LEN + total, &len) == 1;
    total += len;
    ok = ok && EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, TAG_LEN, out + IV_LEN + total) == 1;
    EVP_CIPHER_CTX_free(ctx);
    if (!ok)
        return SEC_ERROR_CRYPT_ENCRYPT;
    *outLen = (uint32_t)(IV_LEN + total + TAG_LEN);
    return SEC_SUCCESS;
}

static int Decrypt(const unsigned char *key, uint32_t keyLen, const unsigned char *data, uint32_t dataLen,
                   unsigned char *out, uint32_t *outLen)
{
    unsigned char aesKey[16];
    unsigned char tag[TAG_LEN];
    int len = 0, total = 0, ok;
    int cipherLen = (int)dataLen - IV_LEN - TAG_LEN;
    EVP_CIPHER_CTX *ctx;

    if (key == NULL || keyLen == 0 || data == NULL || out == NULL || outLen == NULL || cipherLen < 0)
        return SEC_ERROR_CRYPT_DECRYPT;
    if ((uint32_t)cipherLen > *outLen)
        return SEC_ERROR_BUFFER_TOO_SMALL;
    DeriveKey(key, keyLen, aesKey);
    memcpy(tag, data + dataLen - TAG_LEN, TAG_LEN);
    ctx = EVP_CIPHER_CTX_new();
    ok = EVP_DecryptInit_ex(ctx, EVP_aes_128_gcm(), NULL, aesKey, data) == 1
      && EVP_DecryptUpdate(ctx, out, &len, data + IV_LEN, cipherLen) == 1;
    total = len;
    ok = ok && EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, TAG_LEN, tag) == 1
      && EVP_DecryptFinal_ex(ctx, out + total, &len) == 1;
    total += len;
    EVP_CIPHER_CTX_free(ctx);
    if (!ok)
    {
        memset(out, 0, (size_t)cipherLen);                /* no unchecked plain text is left */
        return SEC_ERROR_CRYPT_DECRYPT;
    }
    *outLen = (uint32_t)total;
    return SEC_SUCCESS;
}

/* Reads a file of the key store into buf; returns its length or -1. */
static int ReadStoreFile(const char *name, unsigned char *buf, int size)
{
    char path[1024];
    const char *dir = getenv("SISECURITY_STORE");
    FILE *f;
    int n;

    if (dir == NULL)
        return -1;
    snprintf(path, sizeof(path), "%s/%s", dir, name);
    f = fopen(path, "rb");
    if (f == NULL)
        return -1;
    n = (int)fread(buf, 1, (size_t)size, f);
    fclose(f);
    return n > 0 ? n : -1;
}

int SecCreateSession(uint32_t *SessionID, uint32_t *SessionChallenge)
{
    if (sessionCount >= MAX_SESSIONS)
        return SEC_UNKNOWN_ERROR;
    sessionCount++;
    RAND_bytes((unsigned char *)&sessionChallenge[sessionCount], sizeof(uint32_t));
    *SessionID = sessionCount;
    *SessionChallenge = sessionChallenge[sessionCount];
    return SEC_SUCCESS;
}

/* The response that opens a session is its challenge. */
int SecInitSession(uint32_t SessionID, uint32_t SessionResponse)
{
    if (SessionID < 1 || SessionID > sessionCount || sessionChallenge[SessionID] != SessionResponse)
        return SEC_UNKNOWN_ERROR;
    sessionReady[SessionID] = 1;
    return SEC_SUCCESS;
}

int SecEncryptData(uint32_t SessionID, const unsigned char *btKey, uint32_t dwKeyLen, uint32_t dwKeyType,
                   const unsigned char *btData, uint32_t dwDataLen, unsigned char *btEncryptedData, uint32_t *dwEncryptedDataLen)
{
    if (!ValidSession(SessionID))
        return SEC_UNKNOWN_ERROR;
    if (dwKeyType != 1 && dwKeyType != KEY_TYPE_AES128)
        return SEC_ERROR_CRYPT_ENCRYPT;
    return Encrypt(btKey, dwKeyLen, btData, dwDataLen, btEncryptedData, dwEncryptedDataLen);
}

int SecDecryptData(uint32_t SessionID, const unsigned char *btKey, uint32_t dwKeyLen, uint32_t dwKeyType,
                   const unsigned char *btEncryptedData, uint32_t dwEncryptedDataLen, unsigned char *btPlainData, uint32_t *dwPlainDataLen)
{
    if (!ValidSession(SessionID))
        return SEC_UNKNOWN_ERROR;
    if (dwKeyType != 1 && dwKeyType != KEY_TYPE_AES128)
        return SEC_ERROR_CRYPT_DECRYPT;
    return Decrypt(btKey, dwKeyLen, btEncryptedData, dwEncryptedDataLen, btPlainData, dwPlainDataLen);
}

/* Hash type 1 is SHA-1. */
int SecHashData(uint32_t SessionID, uint32_t dwHashType, const unsigned char *btData, uint32_t dwDataLen,
                unsigned char *btHash, uint32_t *dwHashLen)
{
    if (!ValidSession(SessionID) || dwHashType != 1)
        return SEC_UNKNOWN_ERROR;
    if (*dwHashLen < SHA_DIGEST_LENGTH)
        return SEC_ERROR_BUFFER_TOO_SMALL;
    SHA1(btData, dwDataLen, btHash);
    *dwHashLen = SHA_DIGEST_LENGTH;
    return SEC_SUCCESS;
}

int SecGenerateEncryptionKey(uint32_t SessionID, unsigned char *btKey, uint32_t *dwKeyLen, uint32_t *dwKeyType)
{
    if (!ValidSession(SessionID))
        return SEC_UNKNOWN_ERROR;
    if (*dwKeyLen < 16)
        return SEC_ERROR_BUFFER_TOO_SMALL;
    if (RAND_bytes(btKey, 16) != 1)
        return SEC_UNKNOWN_ERROR;
    *dwKeyLen = 16;
    *dwKeyType = KEY_TYPE_AES128;
    return SEC_SUCCESS;
}

int SecMangleDataForObscureStorage(uint32_t SessionID, const unsigned char *btPlainData, uint32_t dwPlainDataLen,
                                   unsigned char *btEncryptedData, uint32_t *dwEncryptedDataLen)
{
    if (!ValidSession(SessionID))
        return SEC_UNKNOWN_ERROR;
    return Encrypt(mangleKey, sizeof(mangleKey) - 1, btPlainData, dwPlainDataLen, btEncryptedData, dwEncryptedDataLen);
}

int SecDeMangleDataFromObscureStorage(uint32_t SessionID, const unsigned char *btEncryptedData, uint32_t dwEncryptedDataLen,
                                      unsigned char *btPlainData, uint32_t *dwPlainDataLen)
{
    if (!ValidSession(SessionID))
        return SEC_UNKNOWN_ERROR;
    return Decrypt(mangleKey, sizeof(mangleKey) - 1, btEncryptedData, dwEncryptedDataLen, btPlainData, dwPlainDataLen);
}

/* strHostUrl is UTF-16: the key is the one kept for the URL's scheme. */
int SecEncryptWSDataWithCurrentKey(uint32_t SessionID, const unsigned char *btData, uint32_t dwDataLen, const uint16_t *strHostUrl,
                                   unsigned char *btEncryptedData, uint32_t *dwEncryptedDataLen)
{
    char name[64] = "ws_";
    unsigned char key[256];
    int n = 3, keyLen;

    if (!ValidSession(SessionID) || strHostUrl == NULL)
        return SEC_UNKNOWN_ERROR;
    for (; strHostUrl[n - 3] != 0 && strHostUrl[n - 3] != ':' && n < 50; n++)
    {
        uint16_t c = strHostUrl[n - 3];
        name[n] = (char)((c >= 'A' && c <= 'Z') ? c + 32 : (c < 128 ? c : '_'));
    }
    strcpy(name + n, ".key");
    keyLen = ReadStoreFile(name, key, sizeof(key));
    if (keyLen < 0)
        return SEC_ERROR_CRYPT_ENCRYPT;
    return Encrypt(key, (uint32_t)keyLen, btData, dwDataLen, btEncryptedData, dwEncryptedDataLen);
}

int SecDecryptWSData(uint32_t SessionID, const unsigned char *btKey, uint32_t dwKeyLen, const unsigned char *btEncryptedData,
                     uint32_t dwEncryptedDataLen, unsigned char *btPlainData, uint32_t *dwPlainDataLen)
{
    if (!ValidSession(SessionID))
        return SEC_UNKNOWN_ERROR;
    return Decrypt(btKey, dwKeyLen, btEncryptedData, dwEncryptedDataLen, btPlainData, dwPlainDataLen);
}

int SecGetEncryptionKeyPassPhrase(uint32_t SessionID, unsigned char *btKey, uint32_t *dwKeyLen)
{
    unsigned char phrase[256];
    int n;
    if (!ValidSession(SessionID))
        return SEC_UNKNOWN_ERROR;
    n = ReadStoreFile("passphrase", phrase, sizeof(phrase));
    if (n < 0)
        return SEC_UNKNOWN_ERROR;
    if ((uint32_t)n > *dwKeyLen)
        return SEC_ERROR_BUFFER_TOO_SMALL;
    memcpy(btKey, phrase, (size_t)n);
    *dwKeyLen = (uint32_t)n;
    return SEC_SUCCESS;
}
