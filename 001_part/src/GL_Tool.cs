/*
 * Tool flags are powers of two; touch phases count from zero.
 */
using UnityEngine;

public enum GL_TOOLS
{
    NONE = -1, BRUSH = 1, PENCIL = 2, SPRAY = 4, ERASER = 8, MAGIC_BRUSH = 16, BUCKET = 32
}
public enum TOUCH_TYPE { NONE = -1, BEGAN, MOVE, END }
