using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;

/// <summary>
/// This is the main structure to hold information regarding a qrcode that is manually generated, e.g., by the developer in the editor
/// </summary>
public struct QRCodeImageData : IEquatable<QRCodeImageData>
{
    public string bookName;
    public string URL;
    public string description;
    /// <summary>
    /// Also becomes the image file name, so it decides where the image is saved and how it is
    /// named.
    /// </summary>
    public string identifier; //Used to identify this Qrcode in order to get it as save

    // Must be set and will be used by the build to create the qrcode image
    public string path;
    public QRCodeImageSizes size;
    public ImageTransparencyPattern transparency;

    public void SetBuildData(string _URL, Lesson lesson, Chapter chapter, Notebook notebook, Book book, string _path = "")
    {
        bookName = book.DisplayName + " - " + notebook.Name + " - " + chapter.Theme + " - " + lesson.Title;
        // Appends a query to the URL already stored, so calling this twice appends the parameter
        // twice.
        URL = URL + "?URL=" + _URL;
        // Keeps an existing description and uses the lesson description only when it is empty; a
        // null description would throw here.
        description = (description.Length <= 0 ? "" + lesson.Description : description);
        path = _path;
    }

    public void SetBuildData(string _URL, string _bookName, string _path = "")
    {
        bookName = _bookName;
        URL = URL + "?URL=" + _URL;
        description = (description.Length <= 0 ? TextManager.GetText("Alias name:") + " " + _bookName : description);
        path = _path;
    }

    /// <summary>
    /// Two entries are equal when their URLs match, whatever their other fields.
    /// </summary>
    public bool Equals(QRCodeImageData other)
    {
        return this.URL == other.URL;
    }
}

/// <summary>
/// This is the main class to deploy a bunch of qrcodes.
/// On a regular setup we provide, the developer must run the deployer which is inside the unify folder in the editor.
/// This class is prepared to receive a dictionay with all the QR's you want to generate and return the path where the HTML
/// will be placed on. If nothing is provided, we will generate the file within the Application Data folder.
/// </summary>
public class QRCodeDeployer
{
    public static readonly string QRCodeFolderName = "QRCodes";
    public static bool imageFormatIsJPG = false;
    private static QRGenerator imageGenerator;
    private static HTMLParser parser;

    /// <summary>
    /// Deploy the QRCodes as image and HTML Documents
    /// </summary>
    public static void DeployQRCodes(QRCodeImageData[] imagesToDeploy, string pathToDeploy = null)
    {
        UnifyDebugger.Log("-------------------Deploying QR Codes at " + pathToDeploy);
        if (imagesToDeploy == null || imagesToDeploy.Length <= 0)
        {
            return;
        }

        var timer = new Stopwatch();
        timer.Reset();
        timer.Start();

        var QRGeneratedPath = string.Empty;

        //Regarding QR Images, we need to do some treatment in the path
        var imageReferences = new QRCodeImageReference[imagesToDeploy.Length];
        for (int i = 0; i < imagesToDeploy.Length; i++)
            imageReferences[i] = new QRCodeImageReference(imagesToDeploy[i].path, imagesToDeploy[i].identifier, imagesToDeploy[i].bookName, imagesToDeploy[i].description, imagesToDeploy[i].URL, imagesToDeploy[i].size, imagesToDeploy[i].transparency);

        #region Image Path
        if (pathToDeploy == null)//DEFAULT CODE: ASSETS/ {QRCODE-FOLDER-NAME}
            QRGeneratedPath = Application.dataPath + "/" + QRCodeFolderName;
        else
            QRGeneratedPath = pathToDeploy + "/" + QRCodeFolderName;
        #endregion

        //Remove old QRCodes
        try
        {
            if (Directory.Exists(QRGeneratedPath))
            {
                UnifyDebugger.Log("Old QRCode folder deleted at: " + QRGeneratedPath);
                // Must run before the images are generated, or the fresh images in the same folder
                // would be deleted.
                Directory.Delete(QRGeneratedPath, true);
            }
        }
        catch (Exception e)
        {
            UnifyDebugger.LogError("Error. Could not delete old QRCodes folder. " + e.ToString());
        }

        //Initialize the archieves
        imageGenerator = new QRGenerator();
        parser = new HTMLParser();

        //Initialize all variables we want to parse
        var intervalsToParse = new Dictionary<string, string>();
        intervalsToParse.Add("<!--Image Model-->", "<!--/Image Model-->");

        //Initialize the parser with the data we want to parse
        var parserReference = new ParserReference();

        for (int i = 0; i < imageReferences.Length; i++)
        {
            // The saved file name replaces the source path, so the page refers to images beside it
            // in the same folder.
            imageReferences[i].path = imageGenerator.GenerateQRCode(imageReferences[i].URL, imageReferences[i].size, imageReferences[i].name, pathToDeploy, imageReferences[i].transparency);
        }

        /** ALPHABETICALLY SORT THE QRCODE IMAGES **/
        imageReferences = imageReferences.OrderBy(x => x.URL).ToArray(); // Alphabetically sort the index content of each image
        parserReference.SetImageDataToParse("QRCode", imageReferences);

        // Get the document
        var document = parser.ReplaceHTMLContent(Application.dataPath + "/Unify/Editor", intervalsToParse, parserReference);
        if (document == null)
        {
            timer.Stop();
            UnifyDebugger.LogError("An error ocurred during QR code deployment. Time elapsed: " + timer.Elapsed.TotalMilliseconds + " miliseconds.");
            return;
        }

        //Then create the new html document based on the supplied name (path/Qrcodes/QRCodeTemplate.html)
        parser.CreateNewHTMLDocument(document, pathToDeploy);

        timer.Stop();
        UnifyDebugger.Log("QR Code Deployer took: " + timer.Elapsed.TotalMilliseconds.ToString("F0"));
    }
}
