/* Stand-in for the native ARTag wrapper library (ARTagWrapper.dll), which is not available here.
 * It decodes no markers: the dark pixels of a frame stand for the array, which is found when
 * there are any, and the array's pose is worked out from their bounding box. Only the functions
 * that the C# programs call are here. Built into libARTagWrapper.so beside each program's exe. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <GL/gl.h>

#define MAX_ARRAYS 64

static int frame_width, frame_height, frame_bpp;
static double fx, fy, cx, cy;

static char array_names[MAX_ARRAYS][64];
static double array_sides[MAX_ARRAYS];
static int array_count;

static char found;
static int box_left, box_top, box_right, box_bottom;

char init_artag_wrapped(int width, int height, int bpp)
{
    if (width <= 0 || height <= 0 || bpp <= 0)
        return 1;
    frame_width = width;
    frame_height = height;
    frame_bpp = bpp;
    return 0;
}

void close_artag_wrapped(void)
{
    array_count = 0;
    found = 0;
}

void artag_set_camera_params_wrapped(double camera_fx, double camera_fy, double camera_cx, double camera_cy)
{
    fx = camera_fx;
    fy = camera_fy;
    cx = camera_cx;
    cy = camera_cy;
}

/* The array file holds one array a line: its name and its side length. */
int load_array_file_wrapped(const char *file_name)
{
    FILE *file = fopen(file_name, "r");
    if (file == NULL)
        return -1;
    array_count = 0;
    while (array_count < MAX_ARRAYS &&
           fscanf(file, "%63s %lf", array_names[array_count], &array_sides[array_count]) == 2)
        array_count++;
    fclose(file);
    return 0;
}

int artag_associate_array_wrapped(const char *frame_name)
{
    for (int i = 0; i < array_count; i++)
        if (strcmp(array_names[i], frame_name) == 0)
            return i;
    return -1;
}

void artag_set_output_image_mode_wrapped(void)
{
}

int artag_find_objects_wrapped(const unsigned char *rgb_cam_image, char rgb_greybar)
{
    found = 0;
    for (int v = 0; v < frame_height; v++)
        for (int u = 0; u < frame_width; u++)
        {
            const unsigned char *pixel = rgb_cam_image + ((size_t)v * frame_width + u) * frame_bpp;
            int sum = 0;
            for (int c = 0; c < frame_bpp; c++)
                sum += pixel[c];
            if (sum / frame_bpp >= 128)
                continue;
            if (!found || u < box_left) box_left = u;
            if (!found || u > box_right) box_right = u;
            if (!found || v < box_top) box_top = v;
            if (!found || v > box_bottom) box_bottom = v;
            found = 1;
        }
    return 0;
}

char artag_is_object_found_wrapped(int artag_object_num)
{
    return found && artag_object_num >= 0 && artag_object_num < array_count;
}

/* The array faces the camera with its origin at the centre of the dark pixels' box. */
void artag_set_object_opengl_matrix_wrapped(int object_num, char mirror_on)
{
    double u = (box_left + box_right + 1) / 2.0;
    double v = (box_top + box_bottom + 1) / 2.0;
    double d = fx * array_sides[object_num] / (box_right - box_left + 1);
    GLdouble m[16] = { 1, 0, 0, 0,  0, 1, 0, 0,  0, 0, 1, 0,
                       (u - cx) * d / fx, -(v - cy) * d / fy, -d, 1 };
    if (mirror_on)
    {
        m[0] = -m[0];
        m[12] = -m[12];
    }
    glLoadMatrixd(m);
}

char *artag_get_version_wrapped(char *str)
{
    return strdup("stand-in 1.0");
}

/* Returns a malloc'd width x height x 3 buffer of the binary PPM file's pixels. */
unsigned char *read_ppm_wrapped(const char *file_name, int width, int height)
{
    int file_width, file_height, maxval;
    FILE *file = fopen(file_name, "rb");
    if (file == NULL)
        return NULL;
    if (fscanf(file, "P6 %d %d %d", &file_width, &file_height, &maxval) != 3 || fgetc(file) == EOF)
    {
        fclose(file);
        return NULL;
    }
    unsigned char *pixels = calloc((size_t)width * height * 3, 1);
    if (pixels != NULL)
        fread(pixels, 1, (size_t)width * height * 3, file);
    fclose(file);
    return pixels;
}
