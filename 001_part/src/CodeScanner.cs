using UnityEngine;
using System.Collections;
using System;
// Native plugin interop
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Class responsible to display a code scanner
/// </summary>
public class CodeScanner : MonoBehaviour
{
    /// <summary>
    /// The image that has the QR code. It can be a Texture2D
    /// None to show webcam.
    /// </summary>
    public ImageSource imageSource;
    /// <summary>
    /// A specified image texture if used
    /// </summary>
    public Texture2D texture2DSource;

    /// <summary>
    /// A var to store the result of the QR Code read
    /// </summary>
    [HideInInspector]
    public string lastResult;
    /// <summary>
    /// An animator that shows the state of the search
    /// </summary>
    public Animator animator;
    // Object created to retrieve zbar lib results
    public ZbarListener zbarListener;
    // Event QRCodeRead to fire an event after a QrCode is read
    public event EventHandler<EventArgs> QRCodeReadEvent
    {
        add { QRCodeReadEventHandler += value; }
        remove { QRCodeReadEventHandler -= value; }
    }
    private EventHandler<EventArgs> QRCodeReadEventHandler;
    private string stringCheck = string.Empty;

    private Thread qrThread;
    private bool deployThread;
    private bool threadDeployed;
    /// <summary>
    /// Starts true so that Update and both decode coroutines stay idle until Initialize clears it.
    /// </summary>
    private bool isQuit = true;

    private Color32[] c;
    private byte[] cameraPixelArray;
    private int W;
    private int H;
    /// <summary>
    /// Update captures a new frame only while this is true and c is null.
    /// </summary>
    private bool deployThreadToScan = true;
    private Texture2D targetTexture2D;

    private string newResult;

    private TimerFunctions timer;
    //// To use in DecodeImage - Callback to zbar lib
    [DllImport("__Internal")]
    private static extern void DecodeImage(int symbols, byte[] pixelBytes, long length);

    private bool contentCheckSet = false;
    Texture2D sampleImage;
    /// <summary>
    /// Unity Methods
    /// </summary>
    void OnEnable()
    {
        #region Phoning
        if (imageSource == ImageSource.CAMERA)
        {
            if (DeviceCameraService.status == CameraServiceStatus.RUNNING)
            {
                H = DeviceCameraService.camTexture.height;
                W = DeviceCameraService.camTexture.width;
            }
        }
        #endregion
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
        // Skipped when StopScanner already ran or Initialize never did, so the camera service is
        // not stopped twice.
        if (!isQuit)
        {
            StopScanner();
        }
    }


    /// <summary>
    /// Methods
    /// </summary>
    public void SetStringCheck(string _stringCheck)
    {
        contentCheckSet = true;
        stringCheck = _stringCheck;
    }
    /// <summary>
    /// Stop zbar scanner
    /// </summary>
    public void StopScanner()
    {
        isQuit = true;
        if (imageSource == ImageSource.CAMERA)
        {
            DeviceCameraService.Stop();
        }
    }

    /// <summary>
    /// Initializes all objects
    /// </summary>
    public void Initialize()
    {
        // Must be cleared before the coroutines start, because their loops exit at once while
        // isQuit is true.
        isQuit = false;
        // Clean image var
        c = null;
        // Reset scanner
        ResetScanner();
        // setup the image
        switch (imageSource)
        {
            case ImageSource.CAMERA:
                DeviceCameraService.Initialize();
                // Reads W and H only if the camera is already running; otherwise UpdateImageSample
                // sets them from the first captured frame.
                OnEnable();
                break;
            case ImageSource.TEXTURE2D:
                // texture2DSource must be assigned when imageSource is TEXTURE2D, or reading its
                // height throws.
                targetTexture2D = texture2DSource;
                H = targetTexture2D.height;
                W = targetTexture2D.width;
                break;
        }

        // iOS decodes through the native DecodeImage call and gets results later through
        // ZbarListener. Every other platform decodes with ZXing inside the coroutine.
        if (Application.platform == RuntimePlatform.IPhonePlayer) // Zbar lib only for iOS
        {
            DeployZbarListerner();
            // Set a coroutine instead of a thread
            StartCoroutine(DecodeQRCodeZbar());
            deployThread = false;
        }
        else
        {
            // Set a coroutine instead of a thread
            StartCoroutine(DecodeQRCodeZXing());
            deployThread = true;
        }

    }
    public void OnChangeCamera()
    {
    }

    /// <summary>
    /// Use to scan on "Uptate" the image frame (Only for iOS)
    /// </summary>
    public void ScanImageFrame()
    {
        // Captures and decodes in the same call, bypassing the 0.5 second coroutine cadence.
        UpdateImageSample();
        try
        {
            if (c != null)
            {
                // if zbar Lib is enabled
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // Callback to Zbar Lib
                    EncodeSampleImage();
                    DecodeImage(0, cameraPixelArray, cameraPixelArray.Length);

                }
                else // Use ZXING to all other platforms
                {
                    // A buffer of one pixel or less cannot hold a code, so it is dropped instead
                    // of decoded.
                    if (c.Length <= 1)
                    {
                        c = null;
                        return;
                    }
                    var barcodeReader = new ZXing.BarcodeReader();
                    barcodeReader.AutoRotate = false;
                    barcodeReader.TryHarder = false;
                    // c must hold exactly W x H pixels, so W and H must come from the same capture
                    // as c.
                    var result = barcodeReader.Decode(c, W, H);
                    if (result != null)
                    {
                        newResult = result.Text;
                    }
                }
                // Clean image
                c = null;
            }
        }
        catch (Exception e)
        {
            UnifyDebugger.LogError(e);
            // Dropping the frame after a failure makes Update capture a fresh one instead of
            // retrying the same pixels.
            c = null;

        }
    }
    /// <summary>
    /// Encodes the sample pixels c (W x H) as PNG into cameraPixelArray, for Zbar.
    /// </summary>
    private void EncodeSampleImage()
    {
        if (sampleImage == null)
        {
            // Created once with the W and H current at first use, then reused for every later
            // frame.
            sampleImage = new Texture2D(W, H, TextureFormat.RGB24, false, false);
        }
        sampleImage.SetPixels32(c);
        sampleImage.Apply(false);
        // Replaced on every call; DecodeImage receives these PNG bytes and their length.
        cameraPixelArray = sampleImage.EncodeToPNG();
    }
    /// <summary>
    /// Update image sample
    /// </summary>
    private void UpdateImageSample()
    {
        switch (imageSource)
        {
            case ImageSource.CAMERA:
                if (DeviceCameraService.status == CameraServiceStatus.RUNNING)
                {
                    // Pixels are read only when the camera delivered a new frame, so the same
                    // image is not decoded twice.
                    if (DeviceCameraService.camTexture.didUpdateThisFrame)
                    {
                        c = DeviceCameraService.camTexture.GetPixels32();
                        H = DeviceCameraService.camTexture.height;
                        W = DeviceCameraService.camTexture.width;
                        // Zbar only works on iOS
                        if (Application.platform == RuntimePlatform.IPhonePlayer)
                        {
                            EncodeSampleImage();
                        }
                    }
                }
                else if (DeviceCameraService.status == CameraServiceStatus.FAILED)
                {
                    // Setting isQuit here ends Update processing and the decode coroutine loop.
                    StopScanner();
                }
                break;
            case ImageSource.TEXTURE2D:
                // Re-read each time c is cleared, so a static texture is rescanned every cycle.
                // GetPixels32 needs the texture to be CPU-readable.
                c = targetTexture2D.GetPixels32();
                H = targetTexture2D.height;
                W = targetTexture2D.width;
                // Zbar only works on iOS
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    EncodeSampleImage();
                }
                break;
        }
    }
    /// <summary>
    /// Unity Update mehotod
    /// </summary>
    void Update()
    {
        if (!isQuit)
        {
            // Catch image every frame while no image is waiting to be scanned
            if (c == null && deployThreadToScan)
                UpdateImageSample();
            // The result handling fires once per distinct text. Reading the same code again does
            // nothing until ResetScanner clears both values.
            if (newResult != lastResult)
            {
                #region ZXING
                lastResult = newResult;
                CheckScannerResult();

                #endregion
            }
        }
    }
    /// <summary>
    /// Deploy ZbarListererer if not exist
    /// </summary>
    private void DeployZbarListerner()
    {
        // If zbarlistener is not found create an new gameobject
        if (zbarListener == null)
        {
            zbarListener = new GameObject("ZbarListener").AddComponent<ZbarListener>();
            zbarListener.gameObject.transform.SetParent(gameObject.transform);
        }
        // Each call adds another subscription. The handler only assigns newResult, so duplicates
        // set the same value.
        zbarListener.ZbarNewReadEvent += OnNewDecodeRead;
    }
    ////////////////////////////////////////////
    /// OnNewDecodeRead
    /// to retrieve zbarLib results
    ////////////////////////////////////////////
    private void OnNewDecodeRead(object sender, EventArgs e)
    {
        // The sender must be a ZbarListener, or this cast throws.
        newResult = ((ZbarListener)sender).newRead;
    }

    /// <summary>
    /// Method that searches QRCode using Zbarlib (coroutine)
    /// </summary>
    /// <returns>The QR code by thread.</returns>
    System.Collections.IEnumerator DecodeQRCodeZbar()
    {
        while (!isQuit)
        {
            try
            {
                if (c != null)
                {
                    // The decoded text does not come back here; it arrives later through
                    // OnNewDecodeRead.
                    DecodeImage(0, cameraPixelArray, cameraPixelArray.Length);
                    c = null;
                }
            }
            catch (Exception e)
            {
                UnifyDebugger.LogError(e);
                c = null;
            }

            yield return new WaitForSeconds(0.5f);
        }
    }


    /// <summary>
    /// Method that searches QRCode using Zxing
    /// </summary>
    System.Collections.IEnumerator DecodeQRCodeZXing()
    {
        var barcodeReader = new ZXing.BarcodeReader();
        barcodeReader.AutoRotate = false;
        barcodeReader.TryHarder = false;
        while (!isQuit)
        {
            try
            {
                if (c != null)
                {
                    if (c.Length <= 1)
                    {
                        c = null;
                        // continue skips the wait, but c is now null, so the next pass reaches the
                        // yield.
                        continue;
                    }
                    // Decode image
                    var result = barcodeReader.Decode(c, W, H);
                    // If has result
                    if (result != null)
                    {
                        newResult = result.Text;
                    }
                    // Clean image
                    c = null;
                }
            }
            catch (Exception e)
            {
                UnifyDebugger.LogError(e);
                c = null;
            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Reset scanner
    /// </summary>
    public void ResetScanner()
    {
        // Both are set to the same empty value so Update sees no change, and CheckScannerResult
        // ignores empty results anyway.
        lastResult = string.Empty;
        newResult = string.Empty;
        // States from animation
        animator.Play("Searching");
    }


    /// <summary>
    /// Callback after a QRCodeRead
    /// </summary>
    public void CheckScannerResult()
    {
        // If doesn´t have a result recorded
        if (lastResult == string.Empty)
            return;
        // if a string to compare was specified then test it
        if (contentCheckSet && !lastResult.Contains(stringCheck))
            return;
        // Stopping the camera freezes the view on the frame that was found.
        if (DeviceCameraService.status == CameraServiceStatus.RUNNING)
        {
            DeviceCameraService.Stop();
        }
        // Found QR code animation
        animator.Play("Found");
        // Adds a timer to execute the event QRCodeRead after the animation plays
        if (timer == null)
        {
            timer = new GameObject("Timer").AddComponent<TimerFunctions>();
            timer.TimerEvent += (object sender, EventArgs e) =>
            {
                // Cleared before raising the event, so a handler that rescans can start a new
                // timer.
                timer = null;
                if (this.QRCodeReadEventHandler != null) // Ocorre QR Code Event
                    this.QRCodeReadEventHandler(this, EventArgs.Empty);
            };
            timer.SetTimer(2);
        }

    }

}
