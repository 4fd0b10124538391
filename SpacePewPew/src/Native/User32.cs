using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

namespace SpacePewPew.Native;

/// <summary>
/// Native call to the Windows User32 library.
/// </summary>
internal static class User32
{
    /// <summary>
    /// The high-order bit of the result is set while the key is down, so the returned short is
    /// negative.
    /// </summary>
    [DllImport("User32.dll"), SuppressUnmanagedCodeSecurity]
    public static extern short GetKeyState(Keys nVirtKey);
    
    /// <summary>
    /// Reads the key state at the moment of the call, not the state tied to the message queue.
    /// </summary>
    [DllImport("User32.dll"), SuppressUnmanagedCodeSecurity]
    public static extern short GetAsyncKeyState(Keys nVirtKey);

    /// <summary>
    /// Initializes static members of the <see cref="User32"/> class.
    /// </summary>
    static User32() => Marshal.PrelinkAll(typeof(User32));
}
