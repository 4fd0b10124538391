using System.Diagnostics;
using Gorgon.Core;
using Gorgon.Diagnostics;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.IO;
using Gorgon.IO.Providers;
using Gorgon.PlugIns;
using Gorgon.Renderers;
using Gorgon.Timing;
using Gorgon.UI;
using SpacePewPew;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.IO;
using SpacePewPew.Mapping.Resources;
using HighDpiMode = System.Windows.Forms.HighDpiMode;

namespace TestApp;

/// <summary>
/// The main program entry point.
/// </summary>
internal static class Program
{
    #region Variables.
    // The main application window.
    private static FormMain _mainWindow;
    // The graphics context.
    private static GorgonGraphics _graphics;
    // The 2D renderer.
    private static Gorgon2D _renderer;
    // The file system.
    private static IGorgonFileSystem _fileSystem;    
    // The game.
    private static PewPew _pewPew;
    // Input interface.
    private static Input _input;
    // Map data.
    private static Map? _map;
    // Game configuration.
    private static Config _config;
    // The cache for plug ins.
    private static GorgonMefPlugInCache _plugInCache;
    #endregion    

    #region Methods.
    /// <summary>Handles the Deactivate event of the MainWindow control.</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private static void MainWindow_Deactivate(object sender, EventArgs e) => GorgonTiming.TimeScale = 0.0f;

    /// <summary>
    /// This method does all the necessary startup required to actually run the game.
    /// </summary>
    private static void Boot()
    {
        // The wait cursor is reset in the finally block even if booting throws.
        Cursor.Current = Cursors.WaitCursor;

        try
        {
            _plugInCache = new GorgonMefPlugInCache(GorgonApplication.Log);
            _config = Config.Load();

            // Graphics debugging is turned on only when a debugger is attached.
            GorgonGraphics.IsDebugEnabled = Debugger.IsAttached;

            // Build our main interface.
            _mainWindow = new FormMain();
            _mainWindow.CreateControl();
            // Losing focus sets the timing scale to 0, which stops scaled time.
            _mainWindow.Deactivate += MainWindow_Deactivate;

            // The file system provider is loaded from the GorPack plug-in assembly in the plugins
            // folder beside the executable.
            var fsProviderFactory = new GorgonFileSystemProviderFactory(_plugInCache, GorgonApplication.Log);

            // Load the GPU file system.
            IGorgonFileSystemProvider provider = fsProviderFactory.CreateProvider(Path.Combine(Application.StartupPath, "plugins", "Gorgon.FileSystem.GorPack.dll"), "Gorgon.IO.GorPack.GorPackProvider");
            _fileSystem = new GorgonFileSystem(provider, GorgonApplication.Log);
            // The configured data location becomes the root of the virtual file system, so map
            // paths such as /TestMap.spacePpMap resolve against it.
            _fileSystem.Mount(_config.DataLocation);            

            // The rest of the startup, including graphics, runs from the form's Load event.
            _mainWindow.Load += MainWindow_Load;
        }
        finally
        {
            Cursor.Current = Cursors.Default;
        }
    }

    /// <summary>Function to load the map from disk.</summary>
    /// <returns>A tuple containing the loaded map data, and the map resources required to render the map.</returns>
    private static async Task<(Map map, IMapResources resources)> LoadMapDiskAsync()
    {
        // The loader takes the renderer, so this must only be called after _renderer is created in
        // MainWindow_Load.
        IMapLoader loader = new VfsMapLoader(_fileSystem, _renderer);

        // First we load the map definition file to get access to the rest of the file names for the other bits we need 
        // to load. All the other files should be in the same directory, so we need the top directory. In this case it's 
        // someDirectory\subDir\someMap.spMap in the virtual file system.        
        var provider = new MapProvider(_renderer, loader);
        return await provider.LoadAsync("/TestMap.spacePpMap");
    }

    /// <summary>Handles the Load event of the MainWindow control.</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    /// <exception cref="GorgonException">Thrown when there is no video device that supports the hardware feature set.</exception>
    /// <remarks>
    /// This method will enumerate all the video adapters and find the one with the best support for our hardware level. If it
    /// cannot find one, it will throw an exception.
    /// </remarks>
    private static async void MainWindow_Load(object sender, EventArgs e)
    {
        // Declared outside the try so both catch blocks can dispose whatever resources were
        // loaded.
        IMapResources? resources = null;

        // Unsubscribed first so this handler runs only once.
        _mainWindow.Load -= MainWindow_Load;

        try
        {
            _mainWindow.BeginLoad();

            // This prioritizes the adapter with the highest feature support.
            IReadOnlyList<IGorgonVideoAdapterInfo> adapters = await Task.Run(() => GorgonGraphics.EnumerateAdapters(false));

            // The exception is caught below and shown in an error box before the window closes.
            if (adapters.Count == 0)
            {
                throw new GorgonException(GorgonResult.CannotCreate, Properties.Resources.ERR_CANNOT_INIT_NO_COMPATIBLE_DEVICE);
            }

            // Sort by highest feature set.
            IGorgonVideoAdapterInfo adapter = adapters.OrderByDescending(item => item.FeatureSet).First();

            // Each object is built on the one before: graphics, then the 2D renderer, then input
            // and the game.
            _graphics = new GorgonGraphics(adapter, log: GorgonApplication.Log);
            _renderer = new Gorgon2D(_graphics);
            _input = new Input(_mainWindow);
            _pewPew = new PewPew(_mainWindow, _renderer, _input);

            // Load our map data.
            _mainWindow.SetStatus("Loading data...");
            (_map, resources) = await LoadMapDiskAsync();

            await _mainWindow.EndLoadAsync();
            
            // The window may have been closed while loading, and the game is then not started and
            // the loaded resources are released.
            if (_mainWindow.IsClosing)
            {
                resources.Dispose();
                return;
            }

            _mainWindow.Activated += MainWindow_Activated;
            _mainWindow.FormClosing += MainWindow_FormClosing;

            var videoMode = new GorgonVideoMode(_config.Resolution.Width, _config.Resolution.Height, BufferFormat.R8G8B8A8_UNorm);
            // The video mode is set before the map is assigned and the game runs.
            _pewPew.SetMode(ref videoMode, false);

            _pewPew.SetMap(_map, resources);
            _pewPew.Run();
        }
        catch (OperationCanceledException)
        {
            // Cancellation closes the window without showing an error.
            resources?.Dispose();
            _mainWindow?.Close();
        }
        catch (Exception ex)
        {
            // This is an async void handler, so exceptions are handled here rather than left to
            // escape to the message loop.
            GorgonDialogs.ErrorBox(_mainWindow, ex);        
            resources?.Dispose();
            _mainWindow?.Close();
        }
    }

    /// <summary>Handles the FormClosing event of the MainWindow control.</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="FormClosingEventArgs"/> instance containing the event data.</param>
    private static void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
    {        
    }

    /// <summary>Handles the Activated event of the MainWindow control.</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private static void MainWindow_Activated(object sender, EventArgs e)
    {
    }

    /// <summary>The main entry point for the application.</summary>
    [STAThread]
    private static void Main()
    {
        try
        {
            // These calls must come before any window is created, so they precede Boot.
            Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Boot creates _mainWindow, which GorgonApplication.Run needs.
            Boot();

            GorgonApplication.Run(_mainWindow);
        }
        catch (Exception ex)
        {
            ex.Catch(_ => GorgonDialogs.ErrorBox(null, ex), GorgonApplication.Log);
        }
        finally
        {
            // Pending window messages are processed before the handlers are detached.
            Application.DoEvents();
            _mainWindow?.Deactivate -= MainWindow_Deactivate;
            _mainWindow?.FormClosing -= MainWindow_FormClosing;
            _mainWindow?.Activated -= MainWindow_Activated;
            _mainWindow?.Load -= MainWindow_Load;

            // The game and renderer are released before the graphics object they are built on. The
            // plug-in cache goes last.
            _pewPew?.Dispose();
            _renderer?.Dispose();
            _input?.Dispose();            
            _graphics?.Dispose();

            _plugInCache?.Dispose();            
        }
    }
    #endregion
}
