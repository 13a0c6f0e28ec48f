/*
 * Stand-in for the vendor's native APC library and its sign-in and cloud servers,
 * which can't be had here. The "servers" live in this process and reach no network:
 * sign-in keeps the auth URL and accepts any http:// or https:// one; the cloud keeps
 * the verdicts of uploaded files while the library is loaded. An upload is analysed
 * for ANALYSIS_SECONDS; a file holding the EICAR test string is then MALWARE, any
 * other GOODWARE.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <openssl/evp.h>

typedef enum { APC_SUCCESS, APC_CLIENT_OUTDATED, APC_ERR_NOT_INITIALIZED, APC_ERR_AUTH_FAILED, APC_ERR_FILE_READ, APC_ERR_CANCELLED } apc_status;
typedef enum { APC_HINFO_READY, APC_HINFO_PROCESSED, APC_HINFO_UPLOADABLE, APC_HINFO_FILTERED } apc_hash_status;
typedef enum { APC_CAT_UNKNOWN, APC_CAT_GOODWARE, APC_CAT_MALWARE } apc_hash_category;
typedef struct { const uint16_t *filename; uint8_t hash[32]; uint64_t file_size; } apc_file_info;
typedef struct { apc_hash_status status; apc_hash_category category; uint32_t retry; } apc_hash_info;
typedef int (*apc_check_status_cb)(apc_file_info *fi, apc_hash_status status, apc_hash_category category, apc_hash_info *info, uint32_t retry, void *user_data);
typedef int (*apc_upload_start_cb)(uint32_t upload_id, apc_file_info *fi, void *user_data);
typedef int (*apc_upload_progress_cb)(uint32_t upload_id, apc_file_info *fi, double ul_now, double ul_total, void *user_data);
typedef int (*apc_upload_finish_cb)(uint32_t upload_id, apc_file_info *fi, apc_status result, void *user_data);

#define ANALYSIS_SECONDS 3
#define CHUNK_SIZE 65536
#define CHUNK_MICROSECONDS 16000 /* the cloud takes uploads at about 4 MB/s */

static const char eicar[] = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

struct verdict { uint8_t hash[32]; uint64_t size; apc_hash_category category; time_t ready; struct verdict *next; };
static struct verdict *verdicts;
static pthread_mutex_t verdicts_lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized;
static uint16_t *auth_url;
static uint32_t last_upload_id;

static size_t utf16_length(const uint16_t *s)
{
	size_t n = 0;
	while (s && s[n]) n++;
	return n;
}

static int utf16_starts_with(const uint16_t *s, const char *prefix)
{
	for (; *prefix; s++, prefix++)
		if (!s || *s != (uint16_t)*prefix) return 0;
	return 1;
}

/* The file name for fopen: UTF-16 to UTF-8. */
static char *utf8_path(const uint16_t *s)
{
	char *out = malloc(utf16_length(s) * 3 + 1), *p = out;
	for (; *s; s++) {
		uint32_t c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
		else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
	}
	*p = 0;
	return out;
}

static int hash_file(const char *path, apc_file_info *fi)
{
	unsigned char chunk[CHUNK_SIZE];
	size_t n;
	FILE *f = fopen(path, "rb");
	if (!f) return -1;
	EVP_MD_CTX *ctx = EVP_MD_CTX_new();
	EVP_DigestInit_ex(ctx, EVP_sha256(), NULL);
	fi->file_size = 0;
	while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) {
		EVP_DigestUpdate(ctx, chunk, n);
		fi->file_size += n;
	}
	int failed = ferror(f);
	EVP_DigestFinal_ex(ctx, fi->hash, NULL);
	EVP_MD_CTX_free(ctx);
	fclose(f);
	return failed ? -1 : 0;
}

/* The cloud's answer for a hash: filtered, a verdict, under analysis or unknown. */
static apc_status ask_cloud(apc_file_info *fi, apc_check_status_cb status_cb, void *user_data, apc_hash_info *info)
{
	struct verdict *v;
	time_t now = time(NULL);
	info->category = APC_CAT_UNKNOWN;
	info->retry = 0;
	info->status = APC_HINFO_UPLOADABLE;
	pthread_mutex_lock(&verdicts_lock);
	for (v = verdicts; v && (v->size != fi->file_size || memcmp(v->hash, fi->hash, 32)); v = v->next);
	if (fi->file_size == 0) info->status = APC_HINFO_FILTERED;
	else if (v && now < v->ready) { info->status = APC_HINFO_PROCESSED; info->retry = v->ready - now; }
	else if (v) { info->status = APC_HINFO_READY; info->category = v->category; }
	pthread_mutex_unlock(&verdicts_lock);
	return status_cb(fi, info->status, info->category, info, info->retry, user_data) ? APC_ERR_CANCELLED : APC_SUCCESS;
}

static void upload(const char *path, apc_file_info *fi, apc_upload_start_cb start_cb, apc_upload_progress_cb progress_cb, apc_upload_finish_cb finish_cb, void *user_data)
{
	uint32_t upload_id = __sync_add_and_fetch(&last_upload_id, 1);
	apc_status result = APC_ERR_CANCELLED;
	unsigned char chunk[CHUNK_SIZE], *received = NULL;
	uint64_t received_size = 0;
	size_t n;
	if (!start_cb(upload_id, fi, user_data)) {
		FILE *f = fopen(path, "rb");
		result = f ? APC_SUCCESS : APC_ERR_FILE_READ;
		while (result == APC_SUCCESS && (n = fread(chunk, 1, sizeof chunk, f)) > 0) {
			received = realloc(received, received_size + n);
			memcpy(received + received_size, chunk, n);
			received_size += n;
			usleep(CHUNK_MICROSECONDS);
			if (progress_cb(upload_id, fi, (double)received_size, (double)fi->file_size, user_data)) result = APC_ERR_CANCELLED;
		}
		if (result == APC_SUCCESS && (ferror(f) || received_size != fi->file_size)) result = APC_ERR_FILE_READ;
		if (f) fclose(f);
	}
	if (result == APC_SUCCESS) {
		struct verdict *v = calloc(1, sizeof *v);
		memcpy(v->hash, fi->hash, 32);
		v->size = fi->file_size;
		v->category = memmem(received, received_size, eicar, sizeof eicar - 1) ? APC_CAT_MALWARE : APC_CAT_GOODWARE;
		v->ready = time(NULL) + ANALYSIS_SECONDS;
		pthread_mutex_lock(&verdicts_lock);
		v->next = verdicts;
		verdicts = v;
		pthread_mutex_unlock(&verdicts_lock);
	}
	free(received);
	finish_cb(upload_id, fi, result, user_data);
}

apc_status apc_initialize(const uint16_t *proxy)
{
	(void)proxy; /* no network here: the proxy is not used */
	initialized = 1;
	return APC_SUCCESS;
}

apc_status apc_uninitialize(void)
{
	if (!initialized) return APC_ERR_NOT_INITIALIZED;
	initialized = 0;
	return APC_SUCCESS;
}

void apc_set_auth_url(const uint16_t *url)
{
	size_t size = (utf16_length(url) + 1) * sizeof *url;
	free(auth_url);
	auth_url = url ? memcpy(malloc(size), url, size) : NULL;
}

apc_status apc_authenticate(void)
{
	if (!initialized) return APC_ERR_NOT_INITIALIZED;
	if (utf16_starts_with(auth_url, "http://") && utf16_length(auth_url) > 7) return APC_SUCCESS;
	if (utf16_starts_with(auth_url, "https://") && utf16_length(auth_url) > 8) return APC_SUCCESS;
	return APC_ERR_AUTH_FAILED;
}

apc_status apc_check_file(const uint16_t *filename, apc_check_status_cb status_cb, apc_upload_start_cb start_cb, apc_upload_progress_cb progress_cb, apc_upload_finish_cb finish_cb, void *user_data)
{
	apc_file_info fi = { filename };
	apc_hash_info info;
	apc_status result = APC_ERR_NOT_INITIALIZED;
	if (!initialized) return result;
	char *path = utf8_path(filename);
	if (hash_file(path, &fi) != 0) result = APC_ERR_FILE_READ;
	else if ((result = ask_cloud(&fi, status_cb, user_data, &info)) == APC_SUCCESS && info.status == APC_HINFO_UPLOADABLE)
		upload(path, &fi, start_cb, progress_cb, finish_cb, user_data);
	free(path);
	return result;
}

apc_status apc_check_hash(const uint16_t *filename, const uint8_t *hash, uint64_t file_size, apc_check_status_cb status_cb, void *user_data)
{
	apc_file_info fi = { filename };
	apc_hash_info info;
	if (!initialized) return APC_ERR_NOT_INITIALIZED;
	memcpy(fi.hash, hash, 32);
	fi.file_size = file_size;
	return ask_cloud(&fi, status_cb, user_data, &info);
}

const char *apc_strerror(apc_status status)
{
	switch (status) {
	case APC_SUCCESS: return "Success";
	case APC_CLIENT_OUTDATED: return "The client is outdated";
	case APC_ERR_NOT_INITIALIZED: return "The library is not initialized";
	case APC_ERR_AUTH_FAILED: return "The auth URL is not an http:// or https:// URL";
	case APC_ERR_FILE_READ: return "The file can not be read";
	case APC_ERR_CANCELLED: return "Cancelled by a callback";
	}
	return "Unknown error";
}

const char *apc_category_name(apc_hash_category category)
{
	switch (category) {
	case APC_CAT_UNKNOWN: return "UNKNOWN";
	case APC_CAT_GOODWARE: return "GOODWARE";
	case APC_CAT_MALWARE: return "MALWARE";
	}
	return "INVALID";
}
