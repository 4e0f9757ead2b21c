// The start's page art: the Resources the page components load by name (see Program.cs and README).
using UnityEngine;

public static partial class Start
{
    static partial void RegisterPageArt()
    {
        // DotConnectController.dotTexture, Resources.Load("dotImage", typeof(Texture)): the picture
        // of each dot of a figure; a blank placeholder.
        Resources.Register("dotImage", new Texture2D(4, 4));
    }
}
