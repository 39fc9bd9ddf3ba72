/* Stand-in for the native plug-in FFmpegStreamPlayerPlugin (FFmpeg H.264 decoder and movie muxer): decodeFrame reads the sizes from the stream's SPS and, for each coded picture it can decode, yields an RGB24 picture of that size whose rows are grey levels taken from the picture's coded bytes; the muxer writes the stream's parameter sets and each decoded picture's NAL unit (start coded) to the file. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int width, height;            /* from the last SPS */
static int hasPps, hasReference;     /* a PPS, then an I-frame, were decoded since the SPS */
static unsigned char sps[256], pps[256];
static int spsLength, ppsLength;

static unsigned char *picture;       /* the last decoded picture (RGB24, top row first) */
static int pictureSize;
static unsigned char *image;         /* the picture converted for the caller */
static int imageSize;

static unsigned char *frame;         /* the last decoded picture's NAL unit, start coded */
static int frameLength, frameCapacity;

static FILE *saveFile;

typedef struct { unsigned char data[256]; int length, bit; } Bits;

static int readBits(Bits *b, int n)
{
	int v = 0;
	while (n-- > 0) {
		int byte = b->bit >> 3;
		v = (v << 1) | (byte < b->length ? (b->data[byte] >> (7 - (b->bit & 7))) & 1 : 0);
		b->bit++;
	}
	return v;
}

static int readUe(Bits *b)
{
	int zeros = 0;
	while (readBits(b, 1) == 0 && zeros < 31)
		zeros++;
	return (1 << zeros) - 1 + readBits(b, zeros);
}

static int readSe(Bits *b)
{
	int k = readUe(b);
	return (k & 1) ? (k + 1) / 2 : -(k / 2);
}

/* Reads the picture size from an SPS NAL unit (without start code); 0 when it cannot. */
static int readSpsSize(const unsigned char *nal, int length, int *w, int *h)
{
	Bits b = { {0}, 0, 0 };
	int i, zeros = 0;
	for (i = 1; i < length && b.length < (int)sizeof b.data; i++) {  /* the RBSP: emulation prevention bytes removed */
		if (zeros >= 2 && nal[i] == 3) { zeros = 0; continue; }
		zeros = nal[i] == 0 ? zeros + 1 : 0;
		b.data[b.length++] = nal[i];
	}
	int profile = readBits(&b, 8);
	readBits(&b, 16);                          /* constraint flags, level */
	readUe(&b);                                /* seq_parameter_set_id */
	int chromaFormat = 1;
	if (profile == 100 || profile == 110 || profile == 122 || profile == 244 || profile == 44 ||
	    profile == 83 || profile == 86 || profile == 118 || profile == 128) {
		chromaFormat = readUe(&b);
		if (chromaFormat == 3)
			readBits(&b, 1);
		readUe(&b);
		readUe(&b);
		readBits(&b, 1);
		if (readBits(&b, 1))
			return 0;                          /* scaling matrices: not read */
	}
	readUe(&b);                                /* log2_max_frame_num_minus4 */
	int pocType = readUe(&b);
	if (pocType == 0) {
		readUe(&b);
	} else if (pocType == 1) {
		readBits(&b, 1);
		readSe(&b);
		readSe(&b);
		for (i = readUe(&b); i > 0; i--)
			readSe(&b);
	}
	readUe(&b);                                /* max_num_ref_frames */
	readBits(&b, 1);
	int widthInMbs = readUe(&b) + 1;
	int heightInMapUnits = readUe(&b) + 1;
	int frameMbsOnly = readBits(&b, 1);
	if (!frameMbsOnly)
		readBits(&b, 1);
	readBits(&b, 1);                           /* direct_8x8_inference_flag */
	int left = 0, right = 0, top = 0, bottom = 0;
	if (readBits(&b, 1)) {
		left = readUe(&b); right = readUe(&b); top = readUe(&b); bottom = readUe(&b);
	}
	int cropX = chromaFormat == 0 ? 1 : 2;
	int cropY = (chromaFormat == 1 ? 2 : 1) * (2 - frameMbsOnly);
	*w = widthInMbs * 16 - (left + right) * cropX;
	*h = heightInMapUnits * 16 * (2 - frameMbsOnly) - (top + bottom) * cropY;
	return b.bit <= b.length * 8 && *w > 0 && *h > 0;
}

/* Decodes one NAL unit; 1 when it was a picture. Called under lock. */
static int decodeNalUnit(const unsigned char *nal, int length, const unsigned char *startCoded, int startCodedLength)
{
	int type = nal[0] & 0x1f;
	if (type == 7) {
		int w, h;
		if (length <= (int)sizeof sps && readSpsSize(nal, length, &w, &h)) {
			if (w != width || h != height)
				hasPps = hasReference = 0;
			width = w;
			height = h;
			memcpy(sps, nal, length);
			spsLength = length;
		}
		return 0;
	}
	if (type == 8) {
		if (width > 0 && length <= (int)sizeof pps) {
			memcpy(pps, nal, length);
			ppsLength = length;
			hasPps = 1;
		}
		return 0;
	}
	if (type != 1 && type != 5)
		return 0;
	if (!hasPps || (type == 1 && !hasReference))
		return 0;                              /* no parameter sets or no reference picture yet */
	if (type == 5)
		hasReference = 1;
	if (pictureSize != width * height * 3) {
		free(picture);
		pictureSize = width * height * 3;
		picture = calloc(pictureSize, 1);
	}
	for (int y = 0; y < height && length > 1; y++)
		memset(picture + y * width * 3, nal[1 + y % (length - 1)], width * 3);
	if (frameCapacity < startCodedLength) {
		frameCapacity = startCodedLength;
		frame = realloc(frame, frameCapacity);
	}
	memcpy(frame, startCoded, startCodedLength);
	frameLength = startCodedLength;
	return 1;
}

int ffmpegInit(void)
{
	pthread_mutex_lock(&lock);
	width = height = hasPps = hasReference = spsLength = ppsLength = 0;
	pthread_mutex_unlock(&lock);
	return 1;
}

/* buf holds Annex-B NAL units (each after a 00 00 01 or 00 00 00 01 start code). Returns 1 when a new picture is ready. */
int decodeFrame(const unsigned char *buf, int bufLength, int isIFrame)
{
	int decoded = 0, i = 0;
	pthread_mutex_lock(&lock);
	while (i + 3 <= bufLength) {
		if (!(buf[i] == 0 && buf[i + 1] == 0 && buf[i + 2] == 1)) { i++; continue; }
		int startCode = (i > 0 && buf[i - 1] == 0) ? i - 1 : i;
		int start = i + 3, end = start;
		while (end + 3 <= bufLength && !(buf[end] == 0 && buf[end + 1] == 0 && buf[end + 2] == 1))
			end++;
		if (end + 3 > bufLength)
			end = bufLength;
		int next = end;
		while (end > start && buf[end - 1] == 0)
			end--;                             /* the zero before a following 4-byte start code */
		if (end > start)
			decoded |= decodeNalUnit(buf + start, end - start, buf + startCode, end - startCode);
		i = next;
	}
	pthread_mutex_unlock(&lock);
	return decoded;
}

void FFmpegStreamPlayer_ConvertImage(void)
{
	pthread_mutex_lock(&lock);
	if (imageSize != pictureSize) {
		free(image);
		imageSize = pictureSize;
		image = malloc(imageSize > 0 ? imageSize : 1);
	}
	if (pictureSize > 0)
		memcpy(image, picture, pictureSize);
	pthread_mutex_unlock(&lock);
}

unsigned char *FFmpegStreamPlayer_GetImageData(void)
{
	return image;
}

int FFmpegStreamPlayer_GetImageSize(void)
{
	return imageSize;
}

void ffmpegCleanup(void)
{
	pthread_mutex_lock(&lock);
	width = height = hasPps = hasReference = spsLength = ppsLength = 0;
	free(picture);
	picture = NULL;
	pictureSize = 0;
	frameLength = 0;
	pthread_mutex_unlock(&lock);
}

static void writeStartCoded(const unsigned char *nal, int length)
{
	static const unsigned char startCode[] = { 0, 0, 0, 1 };
	fwrite(startCode, 1, 4, saveFile);
	fwrite(nal, 1, length, saveFile);
}

/* Returns 0 when the file is open for writing, -1 when not. */
int muxer_setup_file_to_save(const char *filename, int fps, int w, int h, int bitrate)
{
	pthread_mutex_lock(&lock);
	if (saveFile != NULL)
		fclose(saveFile);
	saveFile = fopen(filename, "wb");
	if (saveFile != NULL && spsLength > 0 && ppsLength > 0) {
		writeStartCoded(sps, spsLength);
		writeStartCoded(pps, ppsLength);
	}
	pthread_mutex_unlock(&lock);
	return saveFile != NULL ? 0 : -1;
}

/* Writes the last decoded picture; returns 0 when written, -1 when not. */
int muxer_save_frame(void)
{
	int result = -1;
	pthread_mutex_lock(&lock);
	if (saveFile != NULL && frameLength > 0 && fwrite(frame, 1, frameLength, saveFile) == (size_t)frameLength)
		result = 0;
	pthread_mutex_unlock(&lock);
	return result;
}

void muxer_finalise_save_file(void)
{
	pthread_mutex_lock(&lock);
	if (saveFile != NULL)
		fclose(saveFile);
	saveFile = NULL;
	pthread_mutex_unlock(&lock);
}
