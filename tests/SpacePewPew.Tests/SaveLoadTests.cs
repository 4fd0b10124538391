/*
 * Round-trips the test map through save and load. It copies the output folder's Data tree to a
 * temporary folder and mounts it in a Gorgon file system. It reads the map, renames it and saves
 * it through MapProvider. It then checks the saved file on disk, rereads it through a fresh mount
 * to compare serialized JSON, and loads it into a Map whose entities must describe the same as the
 * host's running map. The temporary folder is deleted in finally, even when an assertion fails.
 */
using Gorgon.IO;
using Gorgon.UI;
using Newtonsoft.Json;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.IO;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Tests;

public class SaveLoadTests
{
    [Fact]
    public void SavedMapReadsBackEqualAndLoadsTheSameMap()
    {
        using var host = EngineHost.Start(attach: false);
        string dir = Path.Combine(Path.GetTempPath(), "h7-" + Guid.NewGuid().ToString("N"));
        string source = Path.Combine(EngineHost.OutDir, "Data");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            // The +1 drops the separator after the source folder, so the target path stays
            // relative.
            string target = Path.Combine(dir, file.Substring(source.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        try
        {
            // Each call builds a new file system and loader over the same folder, so the second
            // read goes through a new mount.
            VfsMapLoader Mount()
            {
                var fileSystem = new GorgonFileSystem(host.FileSystemProvider, GorgonApplication.Log);
                fileSystem.Mount(dir);
                return new VfsMapLoader(fileSystem, host.Renderer);
            }

            VfsMapLoader loader = Mount();
            MapData data = loader.GetMapData<MapData>("/TestMap.spacePpMap");
            data.DisplayName = "Saved";
            new MapProvider(host.Renderer, loader).Save("/TestMap.spacePpMap", data);

            // The write area is the mounted folder itself.
            Assert.True(File.ReadAllText(Path.Combine(dir, "TestMap.spacePpMap")).Contains("\"Saved\""));
            loader = Mount();
            JsonConverter[] converters = [.. loader.JsonConverters];
            // Compares by JSON made with the loader's own converters, so every serialized field
            // must survive the write and the read.
            Assert.Equal(JsonConvert.SerializeObject(data, converters), JsonConvert.SerializeObject(loader.GetMapData<MapData>("/TestMap.spacePpMap"), converters));

            (Map map, IMapResources resources) = EngineHost.Await(() => new MapProvider(host.Renderer, loader).LoadAsync("/TestMap.spacePpMap"));
            resources.Dispose();
            // Joins every entity list in a fixed order, giving each item's type, name, transform,
            // enabled flag, code class names and data; any change in order or value makes the
            // strings differ.
            static string Describe(Map map) => string.Join("; ", map.Cameras.Cast<Entity>().Concat(map.Lights).Concat(map.Layers).Concat(map.Planets).Concat(map.Ships).Concat(map.Sprites).Concat(map.GuiItems)
                .Select(item => $"{item.GetType().Name} {item.Name} {item.Transform.LocalPosition} {item.Transform.LocalAngle} {item.Transform.LocalScale} {item.IsEnabled} {string.Join(",", item.CodeRegistry.Select(code => code.ClassName))} {string.Join(",", item.Data)}"));
            // The save changed only DisplayName, which Describe leaves out, so the reloaded map
            // must match the map the host loaded from the original file.
            Assert.Equal(Describe(host.Map), Describe(map));
            Assert.Equal(host.Map.MainCamera.Name, map.MainCamera.Name);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
