/*
 * Flood-fills the transparent regions of a reference texture. The constructor splits the reference
 * into fixed pixels (any opacity) and open pixels (alpha 0), and builds a white-on-transparent
 * overlay of the fixed ones. ApplyFloodFill is a coroutine that seeds a breadth-first,
 * eight-neighbour spread from one pixel. CheckAndSpreadFill paints pixels white in textureMatrix
 * and queues their neighbours, and the coroutine yields every few tens of thousands of checks.
 * When the queue drains, the result goes to outputTexture and open pixels are cleared; status must
 * be IDLE to start, ends FINISHED, and ResetBucket returns it to IDLE.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FloodFill
{
    public delegate void BucketEvent();

    public enum BucketStatus
    {
        IDLE,

        PAINTING,

        FINISHED,
    }

    public bool showFloodGrow;

    public int referenceWidth;

    public int referenceHeight;

    public static event BucketEvent onProcess;

    public static event BucketEvent onFinishJob;

    /// <summary>
    /// Per-pixel working colors indexed [row][column]; fixed pixels stay (0,0,0,0), and filled
    /// pixels become white during a fill.
    /// </summary>
    private Color32[][] textureMatrix;

    /// <summary>
    /// Marks pixels already painted in the current fill so the spread never revisits them; cleared
    /// for open pixels when a fill ends.
    /// </summary>
    private bool[][] filledMatrix;

    /// <summary>
    /// Marks pixels with any opacity in the reference; these act as walls and are never painted or
    /// cleared.
    /// </summary>
    private bool[][] fixedMatrix;

    public PaintController go;

    public BucketStatus status;

    private Color32 currentTargetColor = Color.white;

    private Color32 currentColorToFill = Color.black;

    /// <summary>
    /// Breadth-first queue of pixels to examine; queued neighbours may be out of range and are
    /// rejected when checked.
    /// </summary>
    private Queue<PixelIndex> checkList = new Queue<PixelIndex>();

    /// <summary>
    /// Pool of already-processed PixelIndex objects, reused when queueing neighbours so each pixel
    /// does not need a new allocation.
    /// </summary>
    private Stack<PixelIndex> reusableList = new Stack<PixelIndex>();

    /// <summary>
    /// Created once and reused as the target whenever ApplyFloodFill is given a null texture.
    /// </summary>
    private Texture2D lastTextureTofill;

    public Texture2D outputTexture;

    [HideInInspector]
    public Texture2D overlayTexture;

    public bool notSet = true;

    public float bucketDelay = 0.25f;

    /// <summary>
    /// GetPixels32 lists pixels row by row from the bottom, so index (i * width) + j is row i,
    /// column j.
    /// </summary>
    public FloodFill(Texture2D reference)
    {
        Color32[] pixels = reference.GetPixels32();
        referenceWidth = reference.width;
        referenceHeight = reference.height;

        textureMatrix = new Color32[referenceHeight][];
        filledMatrix = new bool[referenceHeight][];
        fixedMatrix = new bool[referenceHeight][];

        Color32[] pixelSet = new Color32[referenceWidth * referenceHeight];

        if (overlayTexture == null)
        {
            overlayTexture = new Texture2D(referenceWidth, referenceHeight, TextureFormat.RGBA32, false);
        }

        for (int i = 0; i < referenceHeight; i++)
        {
            if (textureMatrix[i] == null) { textureMatrix[i] = new Color32[referenceWidth]; }
            if (filledMatrix[i] == null) { filledMatrix[i] = new bool[referenceWidth]; }
            if (fixedMatrix[i] == null)  { fixedMatrix[i] = new bool[referenceWidth]; }

            for (int j = 0; j < referenceWidth; j++)
            {
                textureMatrix[i][j] = new Color32(0, 0, 0, 0);
                // Alpha is a byte, so only fully transparent pixels (a = 0) pass this test; alpha
                // 1 to 255 makes the pixel a fixed wall.
                if(pixels[(i*referenceWidth) + j].a <= 0.8f)
                {
                    filledMatrix[i][j] = false;
                    fixedMatrix[i][j] = false;

                    pixelSet[(i*referenceWidth) + j] = new Color32(0, 0, 0, 0);
                }
                else
                {
                    filledMatrix[i][j] = true;
                    fixedMatrix[i][j] = true;

                    pixelSet[(i*referenceWidth) + j] = new Color32(255, 255, 255, 255);
                }
            }
        }

        // The overlay shows fixed pixels as opaque white and every other pixel as transparent.
        overlayTexture.SetPixels32(pixelSet);
        overlayTexture.Apply(false, false);
    }

    /// <summary>
    /// Only FINISHED goes back to IDLE; a fill that is still PAINTING is left untouched.
    /// </summary>
    public void ResetBucket()
    {
        if (status == BucketStatus.FINISHED)
        {
            status = BucketStatus.IDLE;
        }
    }

    public IEnumerator ApplyFloodFill(Texture2D textureTofill, int i, int j, Color32 colorToFill)
    {
        // A call made while a fill runs, or after a finished fill before ResetBucket, is dropped
        // with a warning.
        if (status != BucketStatus.IDLE)
        {
            UnifyDebugger.LogWarning("Processing bucket use.");
            yield break;
        }

        // i is the row and j the column, and both are clamped into range: i = -3 becomes 0, and i
        // = height + 2 becomes height - 1.
        if (i >= textureMatrix.Length) { i = textureMatrix.Length - 1; }
        else if (i < 0) { i = 0; }

        if (j >= textureMatrix[i].Length) { j = textureMatrix[i].Length - 1; }
        else if (j < 0) { j = 0; }

        if (textureTofill == null)
        {
            if (lastTextureTofill == null)
            {
                lastTextureTofill = new Texture2D(referenceWidth, referenceHeight, TextureFormat.RGBA32, false);
            }

            outputTexture = lastTextureTofill;
        }
        else
        {
            outputTexture = textureTofill;
        }

        status = BucketStatus.PAINTING;
        if (onProcess != null) { onProcess(); }

        // Lets one frame pass after onProcess before the fill work begins.
        yield return null;

        // The target is read from the working matrix at the seed, not from textureTofill.
        currentTargetColor = textureMatrix[i][j];
        currentColorToFill = Color.white;

        checkList.Enqueue(new PixelIndex(i, j));

        // The queue is processed one wave at a time: checkListCount snapshots the current length,
        // so neighbours queued during a wave wait for the next pass.
        int checkListCount = checkList.Count;
        PixelIndex tempPixelIndex = null;
        Color32[] output = null;
        int pixelCheckCount = 0;

        while (checkListCount > 0)
        {
            for (int k = checkListCount; k > 0; k--)
            {
                tempPixelIndex = checkList.Dequeue();
                CheckAndSpreadFill(tempPixelIndex.i, tempPixelIndex.j);

                reusableList.Push(tempPixelIndex);
                tempPixelIndex = null;

                pixelCheckCount++;
                // After 80000 checks, or 40000 when showFloodGrow is set, the coroutine yields a
                // frame; with showFloodGrow it first pushes the partial fill with fixed pixels
                // transparent.
                if(pixelCheckCount > (showFloodGrow ? 40000 : 80000))
                {
                    pixelCheckCount = 0;

                    if (showFloodGrow)
                    {
                        output = new Color32[referenceWidth * referenceHeight];

                        for (int y = 0; y < referenceHeight; y++)
                        {
                            for (int x = 0; x < referenceWidth; x++)
                            {
                                if (!fixedMatrix[y][x])
                                {
                                    output[(y * referenceWidth) + x] = textureMatrix[y][x];
                                }
                                else
                                {
                                    output[(y * referenceWidth) + x] = new Color32(0, 0, 0, 0);
                                }
                            }
                        }

                        ApplyColorToTexture(output);
                        go.ApplyBackOverlayImage();
                    }

                    yield return null;
                }
            }

            checkListCount = checkList.Count;
        }

        // In the final frame, filled open pixels are white, while unfilled open pixels and all
        // fixed pixels are transparent, since fixed entries keep their (0,0,0,0).
        output = new Color32[referenceWidth * referenceHeight];
        for (int y = 0; y < referenceHeight; y++)
        {
            for (int x = 0; x < referenceWidth; x++)
            {
                if (!fixedMatrix[y][x])
                {
                    output[(y * referenceWidth) + x] = textureMatrix[y][x];

                    // Clearing open pixels restores the state the constructor left, so the next
                    // fill starts from a blank matrix.
                    filledMatrix[y][x] = false;
                    textureMatrix[y][x].a = 0;
                    textureMatrix[y][x].r = 0;
                    textureMatrix[y][x].g = 0;
                    textureMatrix[y][x].b = 0;
                }
                else
                {
                    output[(y * referenceWidth) + x] = textureMatrix[y][x];
                }
            }
        }

        ApplyColorToTexture(output);

        // The caller must call ResetBucket before the next ApplyFloodFill can run.
        status = BucketStatus.FINISHED;
        if (onFinishJob != null) { onFinishJob(); }
    }

    void CheckAndSpreadFill(int i, int j)
    {
        if (i >= textureMatrix.Length || i < 0) { return; }
        if (j >= textureMatrix[i].Length || j < 0) { return; }

        // A pixel is painted at most once, never if it is fixed, and only while its current color
        // passes CompareColors.
        if (!filledMatrix[i][j] && !fixedMatrix[i][j] && CompareColors(textureMatrix[i][j], currentTargetColor))
        {
            textureMatrix[i][j] = currentColorToFill;
            filledMatrix[i][j] = true;

            // All eight neighbours, diagonals included, are queued; out-of-range ones are
            // discarded by the bounds checks above when their turn comes.
            for (int k = -1; k <= 1; k++)
            {
                for (int l = -1; l <= 1; l++)
                {
                    if (k == 0 && l == 0) { continue; }

                    if (reusableList.Count > 0)
                    {
                        PixelIndex pixelTemp = reusableList.Pop();
                        pixelTemp.i = i + k;
                        pixelTemp.j = j + l;
                        checkList.Enqueue(pixelTemp);
                    }
                    else
                    {
                        checkList.Enqueue(new PixelIndex(i + k, j + l));
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when a's red, green and blue add up to less than 700: (0,0,0) sums to 0 and passes,
    /// while white (255,255,255) sums to 765 and fails.
    /// </summary>
    bool CompareColors(Color32 a, Color32 b)
    {
        float colorDist = (a.r + a.g + a.b);

        if (colorDist < 700f) { return true; }

        return false;
    }

    /// <summary>
    /// Replaces every pixel of outputTexture and uploads it without mipmaps; the array holds width
    /// × height of the reference.
    /// </summary>
    void ApplyColorToTexture(Color32[] color)
    {
        outputTexture.SetPixels32(color);
        outputTexture.Apply(false, false);
    }

    /// <summary>
    /// Holds a row and column pair; the fields are mutable so pooled instances can be pointed at
    /// new pixels.
    /// </summary>
    class PixelIndex
    {
        public int i;
        public int j;

        public PixelIndex(int _i, int _j)
        {
            i = _i;
            j = _j;
        }
    }
}
