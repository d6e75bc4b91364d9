using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TalnoLia.DataContainer;
using TalnoLia.Events;
using TalnoLia.Helper;

namespace TalnoLia.OperationSystem
{
    /// <summary>
    /// Singleton that installs a low-level keyboard hook in its constructor. Outside this class,
    /// only Escape key-downs are passed on.
    /// </summary>
    public class KeyboardListener
    {
        #region private static members

        private static readonly object Synclock = new object();
        private static KeyboardListener _keyboardListener = null;

        #endregion

        #region events

        #region keyboard

        private event KeyboardListenerHandler KeyDown;

        private event KeyboardListenerHandler KeyUp;

        private event KeyboardListenerHandler KeyESC;

        #endregion keyboard

        #endregion events

        /// <summary>
        /// Singleton Zugriff über die statische Variable <see cref="_keyboardListener"/>
        /// </summary>
        public static KeyboardListener Instance
        {
            get
            {
                lock (Synclock)
                {
                    return _keyboardListener ?? (_keyboardListener = new KeyboardListener());
                }
            }
        }

        /// <summary>
        /// contains hook handle
        /// </summary>
        private IntPtr _ptrHook = IntPtr.Zero;

        #region delegate

        private delegate void KeyboardListenerHandler(Object sender, RawKeyEventArgs e);

        private delegate void HookEventHandler(KeyboardHook.WM wMsg, int vkCode);

        /// <summary>
        /// contains the delegate pointer
        /// </summary>
        private readonly KeyboardHook.EventHandler _handlerProc;

        /// <summary>
        /// contains event handler for user interface
        /// </summary>
        private readonly HookEventHandler _eventHandler;

        #endregion delegate

        public KeyboardListener()
        {
            // The delegate is kept in a field so the garbage collector cannot free it while the
            // native hook still calls it.
            _handlerProc = HookListener;
            _ptrHook = KeyboardHook.SetWindowsHook(_handlerProc);
            _eventHandler = new HookEventHandler(HookEventListener);
            // KeyDown and KeyUp get no subscriber here, so only KeyESC reaches code outside this
            // class.
            KeyESC += SystemContainer.Instance.KeyESCNativeEventCallback;
        }

        /// <summary>
        /// Free the Shit
        /// </summary>
        ~KeyboardListener()
        {
            // The static field keeps the instance reachable, so this can only run during shutdown.
            Dispose();
        }

        /// <summary>
        /// Keyboard Event
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IntPtr HookListener(int nCode, UIntPtr wParam, IntPtr lParam)
        {
            // A negative nCode must be passed on without being handled.
            if (nCode >= 0)
                if (wParam.ToUInt32() == 256 || wParam.ToUInt32() == 257 || wParam.ToUInt32() == 260 || wParam.ToUInt32() == 261)
                {
                    // The first field of the low-level keyboard struct is the virtual-key code.
                    var vkCode = Marshal.ReadInt32(lParam);
                    // BeginInvoke runs the handler on a thread-pool thread, so the hook returns
                    // quickly. Because of this, events can arrive out of order.
                    _eventHandler.BeginInvoke((KeyboardHook.WM)wParam.ToUInt32(), vkCode, null, null);
                }
            // This always runs, so other hooks and applications still get every key.
            return KeyboardHook.CallNextWindowCallback(_ptrHook, nCode, wParam, lParam);
        }

        /// <summary>
        /// Keyboard Event Handler
        /// </summary>
        private void HookEventListener(KeyboardHook.WM wMsg, int vkCode)
        {
            switch (wMsg)
            {
                case KeyboardHook.WM.KEYDOWN:
                    // 27 is the Escape key. Only plain key-down counts, so Escape with Alt held
                    // (SYSKEYDOWN) does not fire KeyESC.
                    if(vkCode == 27)
                        KeyESC?.Invoke(this, new RawKeyEventArgs(vkCode, false));
                    KeyDown?.Invoke(this, new RawKeyEventArgs(vkCode, false));
                    break;

                case KeyboardHook.WM.SYSKEYDOWN:
                    KeyDown?.Invoke(this, new RawKeyEventArgs(vkCode, true));
                    break;

                case KeyboardHook.WM.KEYUP:
                    KeyUp?.Invoke(this, new RawKeyEventArgs(vkCode, false));
                    break;

                case KeyboardHook.WM.SYSKEYUP:
                    KeyUp?.Invoke(this, new RawKeyEventArgs(vkCode, true));
                    break;
            }
        }

        /// <summary>
        /// Free Windows Messagehook
        /// </summary>
        private void Dispose()
        {
            KeyboardHook.WindowsUnhook(_ptrHook);
        }

        /// <summary>
        /// Create Placeholder
        /// Muss Aufgerufen werden damit der Singleton
        /// Erzeugt wird
        /// </summary>
        public void Create()
        {
            
        }
    }
}
