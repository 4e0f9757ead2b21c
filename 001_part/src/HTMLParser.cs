using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Splits an HTML template into named intervals and finds the %%name%% variables in each, so that
/// an interval can be repeated once per record and filled in.
/// </summary>
public class HTMLParser
{
    private class ParsedData
    {
        public int count;
        /// <summary>
        /// Keyed by interval start position, like the other maps; a name used twice in one interval
        /// counts once here.
        /// </summary>
        public Dictionary<int, int> intervalUniqueVariables; // What is the amount of variables that are unique in each interval
        public Dictionary<int, string> interval; // This is the substring with all tags and content
        public Dictionary<int, string> intervalContent; // This is what value (content) do we want to replace by _parcedData key
        public Dictionary<int, Dictionary<int, string>> intervalVariables; // All variables that were found within an interval

        public ParsedData()
        {
            interval = new Dictionary<int, string>();
            intervalContent = new Dictionary<int, string>();
            intervalVariables = new Dictionary<int, Dictionary<int, string>>();
            intervalUniqueVariables = new Dictionary<int, int>();

            count = 0;
        }

        /// <summary>
        /// The start position is the key in every map, so two intervals starting at the same index
        /// would make Add throw.
        /// </summary>
        public void AddItem(int initialPosition, string tags, string content, Dictionary<int, string> variables)
        {
            interval.Add(initialPosition, tags);
            intervalContent.Add(initialPosition, content);
            if (variables != null)
            {
                intervalVariables.Add(initialPosition, variables);
                // GroupBy on the value counts distinct names, e.g. {4:"path", 30:"name",
                // 60:"path"} gives 2.
                var count = variables.GroupBy(x => x.Value).ToArray().Length;
                intervalUniqueVariables.Add(initialPosition, count);
            }

            count++;
        }

        /// <summary>
        /// Holds variables found outside every interval under the key -1; it can only be added
        /// once, and a null map leaves the count unchanged.
        /// </summary>
        public void AddItem(Dictionary<int, string> variables)
        {
            if (variables != null)
            {
                intervalVariables.Add(-1, variables);
                var count = variables.GroupBy(x => x.Value).ToArray().Length;
                intervalUniqueVariables.Add(-1, count);
                this.count++;
            }
        }

        /// <summary>
        /// Check if there is an interval with the supplied tags
        /// </summary>
        /// <returns>The positions of the matching intervals, or null if there are none</returns>
        public int[] hasInterval(string intervalToCompare)
        {
            var result = new List<int>();

            //Go thought all intervals and return the positions that contain the reference
            foreach (var i in interval)
            {
                if (i.Value == intervalToCompare)
                {
                    result.Add(i.Key);
                }
            }

            // Returns null rather than an empty array, so callers must test for null before
            // looping.
            return result.Count > 0 ? result.ToArray() : null;
        }

        /// <summary>
        /// Check if there is an interval with the supplied variable
        /// </summary>
        /// <returns>The positions of the intervals containing the variable, or null if there are none</returns>
        public int[] hasVariable(string variableToCompare)
        {
            var result = new List<int>();

            //Go thought all variables and return the positions that contain the reference
            foreach (var i in intervalVariables)
            {
                if (i.Value.ContainsValue(variableToCompare))
                {
                    result.Add(i.Key);
                }
            }

            return result.Count > 0 ? result.ToArray() : null;
        }
    }

    /// <summary>
    /// A span between two %% marks longer than 30 characters is taken as ordinary markup, not a
    /// variable name.
    /// </summary>
    private int maxVariableNameLenght = 30; //Is the max amount of char variables can be before we consider them something that should be ignored
    private string HTMLDirectoryPath = string.Empty;

    /** Tags related attributes **/
    private List<string> dependencies;
    private string variableTag = "%%";

    public HTMLParser() {}

    /// <summary>
    /// Find the names of the dependencies within this document (relative path)
    /// Dependencies are specified between the tags <!--Dependencies and /Dependencies-->
    /// </summary>
    private void FindDependencies(string htmlDocument)
    {
        // Each dependency is the trimmed text between the start and end markers; later copying
        // treats it as a path relative to the template folder.
        var occurences = 0;
        var searchStartPosition = 0;
        var searchEndPosition = 0;
        var startTag = "<!--Dependencies";
        var endTag = "/Dependencies-->";

        while (true)
        {
            searchStartPosition = htmlDocument.IndexOf(startTag, searchStartPosition);
            if (searchStartPosition != -1)
            {
                searchEndPosition = htmlDocument.IndexOf(endTag, searchStartPosition);
            }

            // If a start marker has no matching end marker, searching stops and no later pairs are
            // read.
            if (searchEndPosition != -1 && searchStartPosition != -1)
            {
                var dependency = htmlDocument.Substring(searchStartPosition + startTag.Length, searchEndPosition - (searchStartPosition + startTag.Length)).Trim();
                if (dependencies == null)
                    dependencies = new List<string>();

                dependencies.Add(dependency);
                // Resume after the end marker so the same pair is not found again.
                searchStartPosition = searchEndPosition + endTag.Length;
                occurences++;
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Read the entire HTML document to extract the information placed between the desired interval. It will also
    /// extract the variables that are expected to be changed by the user.
    /// </summary>
    /// <param name="htmlDocument">The HTML document string to parse</param>
    /// <param name="parseIntervals">The name of the intervals to find the variables in the HTML document</param>
    private ParsedData ReadHTMLToParse(string htmlDocument, Dictionary<string, string> parseIntervals)
    {
        var result = new ParsedData();
        try
        {
            //Look for dependencies
            FindDependencies(htmlDocument);

            //Look for the intervals that the developer logged
            foreach (var interval in parseIntervals)
            {
                var searchStartPosition = 0;
                var searchEndPosition = 0;

                // Only the first occurrence of each start marker is used; later copies of the same
                // interval are ignored.
                searchStartPosition = htmlDocument.IndexOf(interval.Key);
                if (searchStartPosition != -1)
                {
                    searchEndPosition = htmlDocument.IndexOf(interval.Value, searchStartPosition);
                }

                if (searchStartPosition == -1 || searchEndPosition == -1)
                {
                    continue;
                }

                var splicedHTML = htmlDocument.Substring(searchStartPosition, (searchEndPosition + interval.Value.Length) - searchStartPosition);
                // The tags key is the start and end marker joined, and the stored content includes
                // both markers.
                result.AddItem(searchStartPosition, interval.Key + interval.Value, splicedHTML, FindVariables(splicedHTML));
            }

            var restOfTheDocument = new Dictionary<int, string>();

            if (restOfTheDocument != null)
            {
                // Get the rest of the document and check if they have variables. This is used specially for replacing the query values
                foreach (var variable in FindVariables(htmlDocument))
                {
                    var positions = result.hasVariable(variable.Value);

                    if (positions == null)
                    {
                        // Add the remaining interval and variable if it was not found before in any other interval
                        restOfTheDocument.Add(variable.Key, variable.Value);
                    }
                    else
                    {
                        // Clean up rest of document variables from already found variables (we need to tell if the remaining interval contains a variable not seen in other values)
                        var wasFound = true;
                        foreach (var pos in positions)
                        {
                            // A variable only counts as covered when it lies inside an interval
                            // that uses the same name; a name that also appears outside every
                            // interval stays in the rest-of-document set.
                            if (variable.Key > pos && variable.Key < (pos + result.intervalContent[pos].Length))
                            {
                                wasFound = false;
                                continue;
                            }
                        }

                        if (wasFound)
                            restOfTheDocument.Add(variable.Key, variable.Value);
                    }
                }

                result.AddItem(restOfTheDocument);
            }

            return result;
        }
        catch (Exception)
        {
            return result;
        }
    }

    /// <summary>
    /// This method finds the variables, which are values been wrapped within the tags %% and %%.
    /// It will return the variables that were found in the input interval.
    /// </summary>
    /// <param name="interval">The interval to check for variables</param>
    private Dictionary<int, string> FindVariables(string interval)
    {
        // Marks are paired in order: the first %% opens a variable and the next one closes it,
        // even when the span between them is later rejected.
        var startPosition = 0;
        var foundVariables = new Dictionary<int, string>();

        var started = false;
        var start = 0;

        while (startPosition < interval.Length)
        {
            startPosition = interval.IndexOf(variableTag, startPosition);
            if (startPosition != -1)
            {
                if (!started)
                {
                    started = true;
                    start = startPosition;
                }
                else
                {
                    started = false;
                    // Test if we are not trying to treat an entire HTML string or a empty String as a variable
                    if ((startPosition - start) - variableTag.Length <= maxVariableNameLenght &&
                        (startPosition - start) - variableTag.Length != 0)
                    {
                        string variableName = interval.Substring(start + variableTag.Length,
                            (startPosition - start) - variableTag.Length);
                        foundVariables.Add(start, variableName);
                    }
                }

                // Skip past the mark so it is not found again at the same index.
                startPosition += variableTag.Length;
            }
            else
            {
                break;
            }
        }

        // Returns null when nothing is found, which AddItem treats as an interval with no
        // variables.
        return (foundVariables.Count != 0) ? foundVariables : null;
    }

    /// <summary>
    /// Get the document based on its path.
    /// </summary>
    public string GetDocument(string path)
    {
        return (File.Exists(path)) ? File.ReadAllText(path) : null;
    }

    /// <summary>
    /// Create the new HTML document based on the supplied document. It will create the path
    /// </summary>
    public void CreateNewHTMLDocument(string newDocument, string path = null)
    {
        string folderPath = string.Empty;
        string fileName = "Descrição";

        if (path == null)
        {
            folderPath = Application.dataPath + "/" + QRCodeDeployer.QRCodeFolderName;
            path = folderPath + "/" + fileName + ".html";
        }
        else
        {
            folderPath = path + "/" + QRCodeDeployer.QRCodeFolderName;
            path = folderPath + "/" + fileName + ".html";;
        }

        try
        {
            // A failure to create the folder is ignored here; the StreamWriter below then throws
            // if the folder is missing.
            if (!Directory.Exists(folderPath))
            {
                var di = Directory.CreateDirectory(folderPath);
            }
        }
        catch (Exception)
        {
        }

        //Save document
        using (var outputFile = new StreamWriter(path))
            outputFile.Write(newDocument);

        // Copy the dependencies
        if (dependencies != null)
        {
            foreach (var dependency in dependencies)
            {
                var destination = Path.Combine(folderPath, dependency);
                var source = Path.Combine(HTMLDirectoryPath, dependency);
                try
                {
                    
                    // A dependency with an extension is copied as one file; otherwise it is
                    // treated as a folder, and only its top-level files are copied.
                    if(Path.HasExtension(source))
                    {
                        File.Copy(source, destination);

                    }
                    else
                    {
                        if(!Directory.Exists(destination))
                        {
                            var di = Directory.CreateDirectory(destination);
                        }

                        var files = Directory.GetFiles(source);

                        foreach (var file in files)
                        {
                            var name = Path.GetFileName(file);
                            File.Copy(file, Path.Combine(destination, name));
                        }
                    }
                }
                catch (Exception)
                {
                    // A dependency that cannot be copied, including one that already exists at the
                    // destination, is skipped so the rest are still copied.
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Fills the QRCodeTemplate.html found in contentPath: each interval is repeated once per
    /// record of each reference, and the "none" values then replace the leftover variables anywhere
    /// in the page. Returns null when the template is missing.
    /// </summary>
    public string ReplaceHTMLContent(string contentPath, Dictionary<string, string> parseIntervals, ParserReference parserReference)
    {
        var variablesToSubstituteReference = parserReference.GetReference();
        // Kept for CreateNewHTMLDocument, which copies dependencies relative to this folder.
        HTMLDirectoryPath = contentPath;
        // Get the Template we want to parse
        var htmlTemplate = GetDocument(contentPath + "/QRCodeTemplate.html");

        //If there is no QRCode Template, give an error
        if (htmlTemplate == null)
        {
            UnifyDebugger.LogError("QR Code Template could not be found in path: " + contentPath);
            return null;
        }

        // Read the Template and extract the information we want to change
        var parsedData = ReadHTMLToParse(htmlTemplate, parseIntervals);

        // Get the template as string
        var documentToUpdate = htmlTemplate;

        // Create a copy of the information we want to replace. This is necessary because we cant modify the dictionary while using it
        var backupIntervals = new Dictionary<int, string>(parsedData.intervalContent);

        // Start the replacement in the child variables
        foreach (var referenceVar in variablesToSubstituteReference)
        {
            foreach (var variablePosition in parsedData.intervalVariables)
            {
                var i = variablePosition.Key;
                if (i != -1 && referenceVar.Key != "none")
                {
                    //First we need to find the children variables that have a reference amoounts
                    parsedData.intervalContent[i] = CheckForVariablesAndReplace(parsedData.intervalContent[i], variablePosition.Value.Select(x => x.Value).ToArray(), referenceVar.Value);
                }
            }
        }

        // Replace the content of the Document with the parsed values
        foreach (var intervalContent in parsedData.intervalContent)
        {
            // Replaces by the original interval text, so every identical copy of that text in the
            // page is replaced too.
            documentToUpdate = documentToUpdate.Replace(backupIntervals[intervalContent.Key], intervalContent.Value);
        }

        // Find the remaining variales and replace with this default values
        if(variablesToSubstituteReference.ContainsKey("none"))
        {
            // Only the first record of "none" is used; SetDataToParce always stores those values
            // in one record.
            foreach(var var in variablesToSubstituteReference["none"][0])
            {
                documentToUpdate = documentToUpdate.Replace(variableTag + var.Key + variableTag, var.Value);
            }
        }

        return documentToUpdate;
    }

    /// <summary>
    /// Replace the variables in the interval with the respective replacements
    /// </summary>
    private string CheckForVariablesAndReplace(string interval, string[] intervalVariables, Dictionary<string, string>[] variablesToReplace)
    {
        var newInterval = interval;

        if (variablesToReplace == null || intervalVariables == null)
        {
            return newInterval;
        }

        // Variables are taken from the first record only, so every record is assumed to have the
        // same keys.
        var amountOfVariables = variablesToReplace[0].Select(x => x.Key).ToArray().Length;

        var variablesNotFoundInIntervals = variablesToReplace[0].Select(x => x.Key).Where(x => !intervalVariables.Any(y => y == x)).ToArray();

        // Only process if all the variables use are not contained in this interval
        if (variablesNotFoundInIntervals.Length == amountOfVariables)
            return newInterval;

        // Reset the interval so that we can replace all contents in it
        newInterval = string.Empty;

        foreach (var variableToSubstitute in variablesToReplace)
        {
            var tmpInterval = interval;
            foreach (var vars in variableToSubstitute)
            {
                tmpInterval = tmpInterval.Replace(variableTag + vars.Key + variableTag, vars.Value);
            }

            // Produces one copy of the interval per record, one per line, e.g. three images give
            // three filled copies.
            newInterval += tmpInterval + "\n";
        }

        return newInterval;
    }
}
