/*
 * Loads the application settings from appsettings.json in the startup folder into a Config through
 * Newtonsoft.Json.
 */
using System.IO;
using System.Windows.Forms;
using Gorgon.Core;
using Newtonsoft.Json;

namespace TestApp;

/// <summary>
/// OptIn means only members marked JsonProperty are read or written.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Config
{
    /// <summary>
    /// Deserialization throws when this value is absent or null.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    public string DataLocation { get; set; }

    [JsonProperty]
    public SharpDX.Size2 Resolution { get; set; } = new(1920, 1080);

    public static Config Load()
    {
        var serializer = new JsonSerializer();

        using Stream stream = File.OpenRead(Path.Combine(Application.StartupPath, "appsettings.json"));
        using var sr = new StreamReader(stream);
        using var reader = new JsonTextReader(sr);
        return serializer.Deserialize<Config>(reader);
    }
}
