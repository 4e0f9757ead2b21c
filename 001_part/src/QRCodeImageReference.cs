/// <summary>
/// This class stores a reference to a QR image, so that we can pair the URL with the generated image.
/// </summary>
public class QRCodeImageReference
{
    public string path;
    public string name;
    public string bookName;
    public string description;

    public string URL;
    public QRCodeImageSizes size;
    public ImageTransparencyPattern transparency;

    /// <summary>
    /// Create the Image Reference that will be used to parse the image into the html document
    /// </summary>
    /// <param name="_path"> This is the path that the image is saved. This not necessarly needs to be a path to the image, but also the image name itself</param>
    /// <param name="_bookName"> This is the name we are giving to the path that contains the image that we want to parse</param>
    public QRCodeImageReference(string _path, string _name, string _bookName, string _description, string _URL, QRCodeImageSizes _size = QRCodeImageSizes.SIZE_256, ImageTransparencyPattern _transparency = ImageTransparencyPattern.NONE)
    {
        path = _path;
        name = _name;
        bookName = _bookName;
        description = _description;

        URL = _URL;
        size = _size;
        transparency = _transparency;
    }
}
