using System;

namespace SpacePewPew.Mapping.IO;

/// <summary>
/// An argument for the event fired when a file is opened in the <see cref="MapProvider"/>.
/// </summary>
public class FileOpenedArgs
    : EventArgs
{
    /// <summary>
    /// Property to return the path to the file that was opened.
    /// </summary>
    public string Path
    {
        get;
        // Only code in this assembly can set the path; it starts empty, never null.
        internal set;
    } = string.Empty;
}
