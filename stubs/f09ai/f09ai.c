/* Stand-in for the maker's native AI library f09ai (object detection, pose detection and target tracking on MNN
 * models that cannot be had). Plain: the models' paths are kept, object detection finds no object, pose detection
 * gives no pose (OTM, all key points 0), and tracking keeps the target at the rectangle it was started on.
 * Built by stubs/Stubs.csproj with the C compiler into libf09ai.so beside the app. */
#include <string.h>

typedef struct { int pose; float xy_s[51]; } PoseXY;

static char detect_model[1024], pose_model[1024], track_model[1024];
static float track_rect[4];

static void keep(char *to, const char *path) { strncpy(to, path ? path : "", 1023); to[1023] = 0; }

/* The app declares each of detect_init and detect_run twice, with and without the two float thresholds. On x86-64
 * the floats travel in their own registers, so one entry serves both (the thresholds are not used). */
void detect_init(const char *model_path) { keep(detect_model, model_path); }

/* Returns the objects found (5 ints each in out: id, x, y, width, height). */
int detect_run(const unsigned char *img, int h, int w, int *out) { (void)img; (void)h; (void)w; (void)out; return 0; }

void pose_init(const char *model_path) { keep(pose_model, model_path); }
void pose_run(const unsigned char *img, int h, int w, PoseXY *result)
{
    (void)img; (void)h; (void)w;
    if (result) memset(result, 0, sizeof(PoseXY));
}

void track_init(const char *init_model, const char *track_model_path, const unsigned char *img, const float *rect)
{
    (void)init_model; (void)img;
    keep(track_model, track_model_path);
    if (rect) memcpy(track_rect, rect, sizeof track_rect);
}

void track_run(const unsigned char *img, float *result)
{
    (void)img;
    if (result) memcpy(result, track_rect, sizeof track_rect);
}
