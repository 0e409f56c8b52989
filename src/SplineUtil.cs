/*
 * Static helpers that keep spline indices and positions in range. ClampIndex and WrapIndex fit an
 * integer index into 0..len-1, and WrapPosition folds a float position into 0..len according to
 * the spline's wrap mode.
 */
using UnityEngine;

public class SplineUtil {

  public static int ClampIndex(int idx, int len) {
    if (idx < 0) {
      idx = 0;
    } else if (idx > (len - 1)) {
      idx = (len - 1);
    }
    return idx;
  }

  public static int WrapIndex(int idx, int len) {
    if (idx < 0) {
      // A negative index wraps from the end. For example, idx -1 with len 4 gives (4 + -1) % 4 =
      // 3. A len of zero throws on the integer modulo.
      idx = (len + (idx % len)) % len;
    } else if (idx >= (len - 1)) {
      idx = idx % len;
    }
    return idx;
  }

  public static float WrapPosition(BaseSpline.SplineWrapMode wrapmode, float pos, float len) {
    switch (wrapmode) {
    case BaseSpline.SplineWrapMode.Loop:
      if (pos < 0) {
        // Adds whole lengths until pos is no longer negative. For example, pos -2.5 with len 1
        // takes 3 wraps and gives 0.5.
        int numWraps = Mathf.CeilToInt(-pos / len);
        pos += numWraps * len;
      } else if (pos >= len) {
        int numWraps = (int)((pos / len));
        pos -= numWraps * len;
      }
      break;
    case BaseSpline.SplineWrapMode.PingPong:
      if (pos < 0) {
        // An odd wrap count mirrors the position. For example, pos -0.3 with len 1 gives 1 wrap
        // and 1 - (0.7) = 0.3, while pos -1.3 gives 2 wraps and 0.7.
        int numWraps = (int)((-pos / len)) + 1;
        if ((numWraps % 2) == 0) {
          pos += numWraps * len;
        } else {
          pos = len - (pos + numWraps * len);
        }
      } else if (pos >= len) {
        int numWraps = (int)((pos / len));
        if ((numWraps % 2) == 0) {
          pos -= numWraps * len;
        } else {
          // For example, pos 1.5 with len 1 is 1 wrap (odd), so it comes back to 1 - 0.5 = 0.5.
          pos = len - (pos - numWraps * len);
        }
      }			
      break;
    case BaseSpline.SplineWrapMode.Repeat:
      if (pos < 0) {
        int numWraps = Mathf.CeilToInt(-pos / len);
        pos += numWraps * len;
      } else if (pos >= len) {
        int numWraps = (int)((pos / len));
        pos -= numWraps * len;
      }	
      break;
    case BaseSpline.SplineWrapMode.Once:
      if (pos < 0) {
        pos = 0;
      } else if (pos > len) {
        pos = len;
      }	
      break;
    }
    return pos;
  }
}
