namespace TestApp;

/// <summary>
/// The main window of the game: the swap chain is created on it, and it shows the loading status while the map loads.
/// </summary>
internal partial class FormMain
    : Form
{
    /// <summary>
    /// Property to return whether the window is closing.
    /// </summary>
    public bool IsClosing
    {
        get;
        private set;
    }

    /// <summary>
    /// Function to show the loading status.
    /// </summary>
    public void BeginLoad()
    {
        LabelStatus.Text = string.Empty;
        LabelStatus.Visible = true;
    }

    /// <summary>
    /// Function to set the loading status text.
    /// </summary>
    /// <param name="status">The text to show.</param>
    public void SetStatus(string status)
    {
        LabelStatus.Text = status;
        LabelStatus.Refresh();
    }

    /// <summary>
    /// Function to hide the loading status once loading is done.
    /// </summary>
    /// <returns>A task that completes when the status is hidden.</returns>
    public async Task EndLoadAsync()
    {
        SetStatus("Done.");
        await Task.Yield();
        LabelStatus.Visible = false;
    }

    /// <summary>Raises the <see cref="Form.FormClosing" /> event.</summary>
    /// <param name="e">A <see cref="FormClosingEventArgs" /> that contains the event data.</param>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        IsClosing = true;
        base.OnFormClosing(e);
    }

    /// <summary>Initializes a new instance of the <see cref="FormMain" /> class.</summary>
    public FormMain() => InitializeComponent();
}
