using Gorgon.Core;
using Gorgon.Renderers;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;

namespace SpacePewPew.Tests;

public class MapLoadTests
{
    [Fact]
    public void TestMapLoadsAndAttachInitializesItsCode()
    {
        // The map is loaded but its code is not attached, so values can be checked before and
        // after Attach.
        using var host = EngineHost.Start(attach: false);
        Mapping.Map map = host.Map;

        Assert.Equal(["Player", "Defender", "BigShip"], map.Ships.Select(item => item.Name));
        Assert.Equal(["Earf", "Luna"], map.Planets.Select(item => item.Name));
        Assert.Equal(["Main Camera", "Pan Camera"], map.Cameras.Select(item => item.Name));
        Assert.Same(map.Cameras[0], map.MainCamera);
        // Sorted because only the set of sprite names is checked, not their order.
        Assert.Equal(["/BigExplosion.ppMapSprite", "/Bullet.ppMapSprite", "/SmallImpact.ppMapSprite", "/WormHole.ppMapSprite"], map.Sprites.Select(item => item.Name).OrderBy(item => item));
        Assert.Single(map.Layers);
        Assert.Single(map.GuiItems);

        Entity[] all = [.. map.Cameras, .. map.Lights, .. map.Layers, .. map.Planets, .. map.Stars, .. map.Ships, .. map.Sprites, .. map.GuiItems];
        // Each entity's code instances match its registry one for one and in order, by the full
        // name "Assembly.ClassName".
        Assert.All(all, entity => Assert.Equal(entity.CodeRegistry.Select(item => $"{item.Assembly}.{item.ClassName}"), entity.Code.Select(item => item.GetType().FullName)));
        Assert.IsType<TestApp.ShipTestCode>(map.Ships[0].Code[^1]);

        Ship big = host.Ship("BigShip");
        Assert.False(big.ShipConfiguration.HasCloak);

        // Attaching starts the code. The cloak turns HasCloak on, steering takes its angle, the
        // main camera is parented to the player, and every entity is registered once.
        host.Attach();

        Assert.True(big.ShipConfiguration.HasCloak);
        Assert.Equal(315, big.GetCode<SteeringComponent>()!.CurrentAngle, 3);
        Assert.Same(host.Ship("Player").Transform, map.MainCamera.Transform.Parent);
        // Every entity from the typed lists must be registered, and none twice.
        Assert.Equal(all.Length, map.Entities.Count);
        Assert.True(host.RunUntil(() => true, 1));
    }

    [Fact]
    public void AnotherMapIsSeenThroughItsOwnMainCamera()
    {
        using var host = EngineHost.Start();
        (Mapping.Map map, Mapping.Resources.IMapResources resources) = EngineHost.Await(() => host.Provider.LoadAsync("/TestMap.spacePpMap"));

        host.PewPew.SetMap(map, resources);
        // Setting a second map switches the view to that map's own main camera.
        Assert.Same(map.MainCamera, host.PewPew.CurrentCamera);
        Assert.True(host.RunUntil(() => true, 1));

        host.PewPew.UnloadMap();
        resources.Dispose();
    }

    [Theory]
    [InlineData("{ \"Version\": \"1.0\", \"Cameras\": [ ")]
    [InlineData("not json")]
    [InlineData("null")]
    public void MapFileThatIsNotAMapIsAnIOException(string content)
    {
        using var host = EngineHost.Start(attach: false);
        // A unique folder per run keeps runs apart. It is deleted in finally even when the assert
        // fails.
        string dir = Path.Combine(Path.GetTempPath(), "h7-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            File.WriteAllText(Path.Combine(dir, "Bad.spacePpMap"), content);
            host.FileSystem.Mount(dir);

            IOException ex = Assert.Throws<IOException>(() => EngineHost.Await(() => host.Provider.LoadAsync("/Bad.spacePpMap")));
            Assert.Equal("Could not deserialize map data for '/Bad.spacePpMap'.", ex.Message);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void LoadGuardsAgainstMissingFilesAndOverlappingLoads()
    {
        using var host = EngineHost.Start(attach: false);

        // A missing file surfaces as FileNotFoundException, not the IOException used for bad
        // content.
        Assert.Throws<FileNotFoundException>(() => EngineHost.Await(() => host.Provider.LoadAsync("/Nowhere.spacePpMap")));

        // The second call comes while the first is still loading: as the first opens a file.
        Task? second = null;
        // ??= starts the second load on the first file open only; later opens during the same load
        // start nothing.
        host.Provider.FileOpened += (_, _) => second ??= host.Provider.LoadAsync("/TestMap.spacePpMap");
        (Mapping.Map map, Mapping.Resources.IMapResources resources) = EngineHost.Await(() => host.Provider.LoadAsync("/TestMap.spacePpMap"));
        resources.Dispose();
        Assert.Equal(3, map.Ships.Count);
        // The first load still completes with all 3 ships, while the overlapping one fails with a
        // GorgonException wrapped in the task's exception.
        Assert.IsType<GorgonException>(second!.Exception!.InnerException);

        // Two overlapping requests for a sprite that is not cached share the one that lands first (tried a few times, as
        // the first load may end before the second request starts).
        for (int i = 0; i < 5; ++i)
        {
            // The cache is cleared on every pass so both requests miss it.
            host.Resources.SpriteCache.Clear();
            GorgonSprite[] sprites = EngineHost.Await(() => Task.WhenAll(host.Resources.SpriteCache.GetSpriteAsync("/Sprites/Ring.gorSprite"), host.Resources.SpriteCache.GetSpriteAsync("/Sprites/Ring.gorSprite")));
            Assert.Same(sprites[0], sprites[1]);
        }
    }

    [Fact]
    public void AttachRejectsDuplicateEntityNames()
    {
        using var host = EngineHost.Start(attach: false);
        // "PLAYER" differs from "Player" only in case, and attach still rejects it.
        host.Ship("Defender").Name = "PLAYER";

        GorgonException ex = Assert.Throws<GorgonException>(host.Attach);
        Assert.True(ex.Message.Contains("multiple entities with the name"), ex.Message);
    }
}
