/*
 * Collects replacement values for the HTML parser, keyed by a reference name whose value is an
 * array of variable-to-value maps. SetDataToParce puts plain values into one map under "none",
 * which ReplaceHTMLContent substitutes across the whole document. SetImageDataToParse stores one
 * map per image under its own name, and CheckForVariablesAndReplace repeats the matching interval
 * once per map.
 */
using System.Collections.Generic;
using System.Linq;

public class ParserReference
{
    /// <summary>
    /// Base Structure to store Key[[Variable, value]]
    /// eg:
    /// dictionary[maiVariable] =
    /// {
    /// [variable1, value1]
    /// [variable2, value2]
    /// ........
    /// }
    /// </summary>
    private Dictionary<string, Dictionary<string, string>[]> parcerReference;

    public ParserReference()
    {
        parcerReference = new Dictionary<string, Dictionary<string, string>[]>();
    }

    public Dictionary<string, Dictionary<string, string>[]> GetReference()
    {
        return parcerReference;
    }

    public void SetDataToParce(string variableName, string replacement)
    {
        if (parcerReference.ContainsKey("none"))
        {
            // Every plain value shares element 0, and Dictionary.Add throws on a repeated variable
            // name.
            parcerReference["none"][0].Add(variableName, replacement);
        }
        else
        {
            var headerData = new Dictionary<string, string>[1];
            headerData[0] = new Dictionary<string, string>();
            headerData[0].Add(variableName, replacement);
            parcerReference.Add("none", headerData);
        }       
    }

    public void SetImageDataToParse(string referenceName, QRCodeImageReference[] imageReferences)
    {
        var imageData = new List<Dictionary<string, string>>();
        foreach (var imgRef in imageReferences)
        {
            imageData.Add(new Dictionary<string, string>());
            var position = imageData.Count - 1;
            imageData[position].Add("path", imgRef.path);
            imageData[position].Add("name", imgRef.name);
            imageData[position].Add("bookName", imgRef.bookName);
            imageData[position].Add("description", imgRef.description);
        }

        // Add throws if referenceName was already set, so each image set can be registered only
        // once.
        parcerReference.Add(referenceName, imageData.ToArray());
    }
}
