/*
 * Polls keyboard and mouse state and turns it into edge events: IsKeyDown and IsMouseButtonDown
 * report a press once, and IsKeyUp and IsMouseButtonUp report a release once. The query methods
 * and ResetKeyState share the sets and flags of reported presses and releases. ResetKeyState moves
 * released keys into the up state and clears what was already consumed, so the edge queries depend
 * on it running between polls. Mouse wheel movement arrives through an event on the wrapped
 * control, and Dispose unhooks that event.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SharpDX;
using SpacePewPew.Native;
using Vector2 = System.Numerics.Vector2;

namespace SpacePewPew;

public class Input : IDisposable
{
    #region Variables

    private MouseButtons   _downButtons;
    private MouseButtons   _upButtons;
    private MouseButtons   _releasedButtons;
    private readonly HashSet<Keys> _downKeys = new();
    private readonly HashSet<Keys> _upKeys = new();
    private readonly Keys[]        _keyList;
    private readonly MouseButtons[] _buttonList;
    private readonly Control           _control;

    #endregion

    #region Properties

    /// <summary>
    /// Uses the cursor's screen coordinates, not coordinates relative to the control.
    /// </summary>
    public Vector2 MousePosition => new(Cursor.Position.X, Cursor.Position.Y);
    public int     MouseWheelDelta { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// Overwrites rather than adds, so if two wheel events arrive before the next reset only the
    /// last delta remains.
    /// </summary>
    private void Control_MouseWheel(object sender, MouseEventArgs e) => MouseWheelDelta = e.Delta;
    
    internal void ResetKeyState()
    {
        _upKeys.Clear();
        // Mouse button flags are cleared here and rebuilt below from buttons still held. A button
        // reported down and released since then is kept for one frame, so its release is reported.
        _upButtons = 0;
        _releasedButtons = _downButtons & ~Control.MouseButtons;
        _downButtons = 0;

        // Keys reported down but no longer held become pending releases for IsKeyUp.
        foreach (var key in _downKeys)
            if (!IsKeyPressed(key))
                _upKeys.Add(key);
        
        _downKeys.ExceptWith(_upKeys);
        
        for (var i = 0; i < _buttonList.Length; i++)
        {
            var button = _buttonList[i];

            if (IsMouseButtonPressed(button) && (_downButtons & button) != button && (_upButtons & button) != button)
            {
                _downButtons |= button;
            }
        }
        
        MouseWheelDelta = 0;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsKeyPressed(Keys key) => (User32.GetAsyncKeyState(key) & 0x8000) == 0x8000;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsMouseButtonPressed(MouseButtons button) => (Control.MouseButtons & button) == button;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsKeyDown(Keys key)
    {
        if (!IsKeyPressed(key) || _downKeys.Contains(key))
            return false;

        _downKeys.Add(key);

        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsKeyUp(Keys key)
    {
        // True only once per release: the key must be up and pending from ResetKeyState, and it is
        // then removed.
        if (IsKeyPressed(key) || !_upKeys.Contains(key))
            return false;

        _upKeys.Remove(key);
        
        return true;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsMouseButtonDown(MouseButtons button)
    {
        if (!IsMouseButtonPressed(button) || (_downButtons & button) == button)
            return false;

        _downButtons |= button;
        
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsMouseButtonUp(MouseButtons button)
    {
        // A release counts only if the button is not held, was not already reported up, and was
        // either recorded down or kept as released.
        if (IsMouseButtonPressed(button) || (_upButtons & button) == button || ((_downButtons | _releasedButtons) & button) != button)
            return false;

        _downButtons &= ~button;
        _releasedButtons &= ~button;
        _upButtons |= button;
        
        return true;
    }
    
    #endregion

    public Input(Control window)
    {
        _control = window;
        _control.MouseWheel += Control_MouseWheel;
        _keyList = (Keys[])Enum.GetValues(typeof(Keys));
        _buttonList = (MouseButtons[])Enum.GetValues(typeof(MouseButtons));
    }
    
    public void Dispose() => _control.MouseWheel -= Control_MouseWheel;
}
