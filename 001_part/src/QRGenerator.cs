using System;
using System.IO;
using ZXing;
using UnityEngine;

/// <summary>
/// Class to generate the image containing the qr code. It will use the configuration made in QRConstants.cs
/// </summary>
public class QRGenerator
{
    public Texture2D QRImage;

    /// <summary>
    /// This will generate a QRCode with provided text in the text encoding parameter
    /// </summary>
    /// <param name="textForEncoding">The text to encode in the qrcode</param>
    /// <param name="fileName">The file name</param>
    /// <param name="imagePath">The path that we want to save it, if none will be saved on the default folder</param>
    /// <returns>The file name of the saved image</returns>
    public string GenerateQRCode(string textForEncoding, QRCodeImageSizes imageSize, string fileName = "defaul", string imagePath = null, ImageTransparencyPattern transparency = ImageTransparencyPattern.NONE)
    {
        //Create the texture
        var baseQREncodingSize = 256; //256x256
        // Encoding is always done at 256x256; the size setting is applied afterwards as a
        // whole-number scale factor.
        QRImage = new Texture2D(baseQREncodingSize, baseQREncodingSize);

        //Encode the text and apply in the texture
        var matrix = Encode(textForEncoding, baseQREncodingSize, baseQREncodingSize);
        QRImage.SetPixels32(matrix);
        QRImage.Apply();

        //Scale it up
        var imageTexture = ScaleTexture(QRImage, (int)imageSize, transparency);
        imageTexture.Apply();

        //Make the name pretty (RADIX symbol)
        var names = fileName.Split('.');

        ImageFormat format = ImageFormat.PNG;
        // Only a name with exactly one dot picks a format; "a.jpg" saves as JPG, while "a.b.jpg"
        // saves as PNG under the name "a".
        if (names.Length == 2)
        {
            format = (names[1] == "jpg") ? ImageFormat.JPG : ImageFormat.PNG;
        }

        //Save the Image
        var path = SaveImageFile(imageTexture, names[0], format, imagePath);
        return path;
    }

    /// <summary>
    /// Encode the text based only on the width and the height. This will only resize
    /// the image, but will keep the original amount of pixels to encode all the data user
    /// wants.
    /// </summary>
    private Color32[] Encode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter();
        writer.Format = BarcodeFormat.QR_CODE;
        writer.Options.Height = height;
        writer.Options.Width = width;
        // With no margin the code fills the whole texture, so scaling adds no border.
        writer.Options.Margin = 0; //This will make sure there is no internal whitespace in the qrcode

        return writer.Write(textForEncoding);
    }

    /// <summary>
    /// This will return with the file name of the image
    /// </summary>
    private string SaveImageFile(Texture2D image, string fileName, ImageFormat imageFormat, string imagePath)
    {
        byte[] bytes = null;
        var ext = string.Empty;
        switch (imageFormat)
        {
            case ImageFormat.JPG:
                bytes = image.EncodeToJPG();
                ext = ".jpg";
                break;
            case ImageFormat.PNG:
                bytes = image.EncodeToPNG();
                ext = ".png";
                break;
        }

        var path = string.Empty;
        var folderPath = string.Empty;

        //Each image is unique, so we want to check if there is already one with the same name
        var index = 1;
        // Adds a counter instead of overwriting: "code.png", then "code2.png", "code3.png" and so
        // on.
        do
        {
            if (imagePath == null)
            {
                folderPath = Application.dataPath + "/" + QRCodeDeployer.QRCodeFolderName;
                path = folderPath + "/" + fileName + (index <= 1 ? string.Empty : index.ToString()) + ext;
            }
            else
            {
                folderPath = imagePath + "/" + QRCodeDeployer.QRCodeFolderName;
                path = folderPath + "/" + fileName + (index <= 1 ? string.Empty : index.ToString()) + ext;
            }

            index++;
        }
        while (File.Exists(path));

        try
        {
            if (!Directory.Exists(folderPath))
            {
                var di = Directory.CreateDirectory(folderPath);
            }
        }
        catch (Exception e)
        {
            UnifyDebugger.LogError("Error. Could not create QRCodes image folder." + e.ToString());
        }

        using (var stream = File.Open(path, FileMode.Create))
        {
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(bytes);
            }
        }

        // Only the file name is returned; the HTML page lies in the same folder, so this works as
        // a relative link.
        return Path.GetFileName(path); // The path is absolute at this point, so only the file name is returned
    }

    /// <summary>
    /// Nearest-neighbour scaling by a whole number: each source pixel becomes a scaleFactor by
    /// scaleFactor block, e.g. 256 x 2 gives 512x512.
    /// </summary>
    public Texture2D ScaleTexture(Texture2D source, int scaleFactor, ImageTransparencyPattern transparency = ImageTransparencyPattern.NONE)
    {
        if (scaleFactor < 1)
        {
            UnifyDebugger.LogError("ScaleFactor passed does not make sense! -> " + scaleFactor);
            return source;
        }

        int newWidth = source.width * scaleFactor;
        int newHeight = source.height * scaleFactor;

        var pixels = source.GetPixels32();
        Texture2D newSource = new Texture2D(newWidth, newHeight);

        // The new width and height of the target texture
        Color32[] targetPixels = new Color32[newWidth * newHeight];

        // Relies on the fact that there are always scaleFactor number of rows and cols 
        // being newWidth long.
        Color32[] cols = new Color32[newWidth];

        // Cols in the texture 2D array being chewed up over the rows and cols x axis
        for (var y = 0; y < source.height; y++)
        {
            // mid pixels
            var thisPixel = y * source.width;
            for (var x = thisPixel; x < (y + 1) * source.width; x++)
            {
                // loop across the scalefactors to fill in a multipixel section
                for (var c = 0; c < scaleFactor; c++)
                {
                    // Transparency is written into the source pixel array, so each pixel is
                    // processed again for each copy, with the same result.
                    switch(transparency)
                    {
                        case ImageTransparencyPattern.NONE:
                            break;
                        case ImageTransparencyPattern.BACKGROUND:
                            // Only pure white (255,255,255) counts as background, and only pure
                            // black counts as content.
                            if (pixels[x].r == 255 && pixels[x].g == 255 && pixels[x].b == 255)
                                pixels[x].a = 0;
                            break;
                        case ImageTransparencyPattern.CONTENT:
                            if (pixels[x].r == 0 && pixels[x].g == 0 && pixels[x].b == 0)
                                pixels[x].a = 0;
                            break;
                    }
                    
                    
                    // Builds one scaled row: source column x - thisPixel goes into target columns
                    // (x - thisPixel) * scaleFactor to that plus scaleFactor - 1.
                    cols[(x - thisPixel) * scaleFactor + c] = pixels[x];
                }
            }

            // Relies on the fact that there are always scaleFactor number of rows and cols being newWidth long
            for (var rowScaler = 0; rowScaler < scaleFactor; rowScaler++)
            {
                for (var colScaler = 0; colScaler < newWidth; colScaler++)
                {
                    // That scaled row is then written scaleFactor times, to rows y * scaleFactor
                    // up to y * scaleFactor + scaleFactor - 1.
                    targetPixels[((y * scaleFactor) + rowScaler) * newWidth + colScaler] = cols[colScaler];
                }
            }
        }

        // Required for scaled pixel reading
        newSource.SetPixels32(targetPixels);

        return newSource;
    }
}
