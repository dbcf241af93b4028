/* Stand-in for ImageTransform of the workstation's native NovelImageAlgorithmd.dll.
   Maps the source image into the destination through the 3x3 matrix m (row-major, affine),
   about the image centre: dst = m * (src - centre) + centre, with y pointing down, so that a
   positive angle turns the image clockwise on screen, as the image view does. Each destination
   pixel is sampled bilinearly from the source; one that falls outside the source becomes 0. */
#include <stdbool.h>
#include <stdint.h>

bool ImageTransform(const void *srcImage, int srcWidth, int srcHeight, int imageType,
                    void *dstImage, int dstWidth, int dstHeight, const double *m)
{
    if (srcImage == 0 || dstImage == 0 || m == 0 || imageType != 2) return false;
    const uint16_t *src = srcImage;
    uint16_t *dst = dstImage;
    double det = m[0] * m[4] - m[1] * m[3];
    if (det == 0) return false;
    double scx = (srcWidth - 1) / 2.0, scy = (srcHeight - 1) / 2.0;
    double dcx = (dstWidth - 1) / 2.0, dcy = (dstHeight - 1) / 2.0;
    for (int y = 0; y < dstHeight; ++y)
    {
        for (int x = 0; x < dstWidth; ++x)
        {
            double u = x - dcx - m[2], v = y - dcy - m[5];
            double sx = (m[4] * u - m[1] * v) / det + scx;
            double sy = (m[0] * v - m[3] * u) / det + scy;
            double value = 0;
            if (sx >= 0 && sy >= 0 && sx <= srcWidth - 1 && sy <= srcHeight - 1)
            {
                int x0 = (int)sx, y0 = (int)sy;
                int x1 = x0 + 1 < srcWidth ? x0 + 1 : x0, y1 = y0 + 1 < srcHeight ? y0 + 1 : y0;
                double fx = sx - x0, fy = sy - y0;
                const uint16_t *r0 = src + (long)y0 * srcWidth, *r1 = src + (long)y1 * srcWidth;
                value = (r0[x0] * (1 - fx) + r0[x1] * fx) * (1 - fy) + (r1[x0] * (1 - fx) + r1[x1] * fx) * fy;
            }
            dst[(long)y * dstWidth + x] = (uint16_t)(value + 0.5);
        }
    }
    return true;
}
