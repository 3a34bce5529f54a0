/*
 * Types text into the command surface by watching keys through a keyboard hook on the creating
 * thread. On key-down, OnKey asks Take whether to swallow the key; Take turns it into characters,
 * appends them to a shared buffer and queues at most one Flush on the owner's thread. Flush hands
 * the collected text to deliver in a single call. Key codes swallowed on key-down are remembered
 * so their key-ups are swallowed too, and Dispose removes the hook.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Jalvolix
{
    // The keyboard channel of the command surface. Keys are observed through a hook and
    // taken only while the surface is focused.
    internal sealed class ViewTyping : IDisposable
    {
        /// <summary>
        /// Kept in a field so the garbage collector cannot reclaim the delegate while native code
        /// still calls it.
        /// </summary>
        private readonly KeyboardProc callback;
        private readonly Control owner;
        private readonly Func<IntPtr, bool> wants;
        private readonly Action<string> deliver;
        private IntPtr hook;
        /// <summary>
        /// Characters collected between queuing a Flush and running it.
        /// </summary>
        private readonly StringBuilder pending = new StringBuilder();
        /// <summary>
        /// Virtual-key codes swallowed on key-down whose key-up is still due.
        /// </summary>
        private readonly HashSet<int> taken = new HashSet<int>();
        private readonly byte[] state = new byte[256];
        private readonly char[] text = new char[8];
        /// <summary>
        /// True while a Flush is queued, so a burst of keys yields one delivery.
        /// </summary>
        private bool posted;

        internal ViewTyping(Control owner, Func<IntPtr, bool> wants, Action<string> deliver)
        {
            this.owner = owner;
            this.wants = wants;
            this.deliver = deliver;
            callback = OnKey;
            // A failed install leaves hook at IntPtr.Zero, which Installed reports.
            hook = SetWindowsHookEx(2 /* WH_KEYBOARD */, callback, IntPtr.Zero, GetCurrentThreadId());
        }

        private delegate IntPtr KeyboardProc(int code, IntPtr key, IntPtr state);

        // Observation is scoped to the current thread - never to the whole session, which is
        // what `0` does.
        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int type, KeyboardProc callback, IntPtr module, uint thread);
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hook);
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr key, IntPtr state);
        [DllImport("user32.dll")]
        private static extern IntPtr GetFocus();
        [DllImport("user32.dll")]
        private static extern short GetKeyState(int key);
        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] state);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicode(
            uint key, uint scan, byte[] state, [Out] char[] text, int size, uint flags);
        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        internal bool Installed => hook != IntPtr.Zero;

        private IntPtr OnKey(int code, IntPtr key, IntPtr flags)
        {
            // Any code other than 0 (HC_ACTION) goes straight to the next hook.
            if (code == 0)
            {
                try
                {
                    var keyCode = key.ToInt32();
                    var bits = flags.ToInt64();
                    // Bit 31 of the key flags is set on key release.
                    if ((bits & unchecked((long)0x80000000)) != 0)
                    {
                        // The release of a key this channel took - swallowed as well, or the
                        // application would see a key-up with no matching key-down.
                        if (taken.Remove(keyCode)) return new IntPtr(1);
                    }
                    else if (Take(keyCode, bits))
                    {
                        // A nonzero result keeps the key from reaching the focused window.
                        return new IntPtr(1);
                    }
                }
                catch
                {
                    // On an exception the buffered text is dropped and the key passes on
                    // unchanged.
                    pending.Length = 0;
                    posted = false;
                }
            }
            return CallNextHookEx(hook, code, key, flags);
        }

        // Only keys that would edit text are taken, only while the surface is focused, and
        // each key's release too.
        private bool Take(int vk, long bits)
        {
            if (!CommandSuggestions.Typable(vk)) return false;
            // Rejects the key when exactly one of Ctrl and Alt is down: Ctrl alone gives true !=
            // false and is refused, while Ctrl plus Alt (AltGr) is allowed through.
            if ((GetKeyState((int)Keys.ControlKey) < 0) != (GetKeyState((int)Keys.Menu) < 0)) return false;
            if (GetKeyState((int)Keys.LWin) < 0 || GetKeyState((int)Keys.RWin) < 0 || Control.MouseButtons != MouseButtons.None)
                return false;
            // wants decides from the handle of the focused window.
            if (owner.IsDisposed || !owner.IsHandleCreated || !wants(GetFocus())) return false;
            if (!GetKeyboardState(state)) return false;
            // Mapped through the current keyboard state.
            var produced = ToUnicode((uint)vk, (uint)((bits >> 16) & 255), state, text, text.Length, 0);
            // A negative result (a dead key) is still taken but adds no text.
            if (produced == 0) return false;
            if (produced > 0)
            {
                produced = Math.Min(produced, text.Length);
                // A key that yields any control character, such as Backspace, is left to the
                // control.
                for (var i = 0; i < produced; i++) if (char.IsControl(text[i])) return false;
                pending.Append(text, 0, produced);
                if (!posted)
                {
                    posted = true;
                    owner.BeginInvoke((Action)Flush);
                }
            }
            taken.Add(vk);
            return true;
        }

        private void Flush()
        {
            // Cleared first so keys arriving during delivery queue a fresh Flush.
            posted = false;
            if (pending.Length == 0) return;
            var typed = pending.ToString();
            pending.Length = 0;
            // A failure while delivering is left to the shared handler.
            Ui.Safe(() => deliver(typed));
        }

        public void Dispose()
        {
            if (hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hook);
                hook = IntPtr.Zero;
            }
            pending.Length = 0;
            // Pending key-ups are forgotten, since no hook remains to swallow them.
            taken.Clear();
        }
    }
}
