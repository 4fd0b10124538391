namespace TestApp;

partial class FormMain
{
    private Label LabelStatus;

    private void InitializeComponent()
    {
        LabelStatus = new Label();
        SuspendLayout();
        LabelStatus.Dock = DockStyle.Fill;
        LabelStatus.ForeColor = System.Drawing.Color.White;
        LabelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        LabelStatus.Visible = false;
        BackColor = System.Drawing.Color.Black;
        ClientSize = new System.Drawing.Size(1024, 768);
        Controls.Add(LabelStatus);
        StartPosition = FormStartPosition.CenterScreen;
        Text = "TestApp";
        ResumeLayout(false);
    }
}
