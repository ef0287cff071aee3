// Stand-in for the task document model of the AutoMate.Tasks library: a key combination such as
// "Ctrl + Alt + F5" that starts, pauses, steps or stops a task run.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AutoMate.Tasks
{
    /// <summary>
    /// A key with its modifier keys. An empty hot key (from empty text) matches nothing.
    /// </summary>
    public class HotKey
    {
        #region Properties

        /// <summary>The key without modifiers (Keys.None for an empty hot key).</summary>
        public Keys Key { get; private set; }

        /// <summary>Whether Ctrl is part of the combination.</summary>
        public bool Ctrl { get; private set; }

        /// <summary>Whether Alt is part of the combination.</summary>
        public bool Alt { get; private set; }

        /// <summary>Whether Shift is part of the combination.</summary>
        public bool Shift { get; private set; }

        /// <summary>Whether the Windows key is part of the combination.</summary>
        public bool Win { get; private set; }

        /// <summary>True when no key is set.</summary>
        public bool IsEmpty
        {
            get { return Key == Keys.None; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The key names that the options' hot key fields (HotkeyTextbox) write where they are not
        /// Keys names ("Num 0" to "Num 9" are read as NumPad0 to NumPad9).
        /// </summary>
        private static readonly Dictionary<string, Keys> s_KeyNames = new Dictionary<string, Keys>(StringComparer.OrdinalIgnoreCase)
        {
            { ",", Keys.Oemcomma }, { ".", Keys.OemPeriod }, { "/", Keys.OemQuestion }, { ";", Keys.OemSemicolon },
            { "'", Keys.OemQuotes }, { "[", Keys.OemOpenBrackets }, { "]", Keys.OemCloseBrackets }, { "\\", Keys.OemPipe },
            { "`", Keys.Oemtilde }, { "-", Keys.OemMinus }, { "=", Keys.Oemplus }, { "Num /", Keys.Divide },
            { "Num *", Keys.Multiply }, { "Num -", Keys.Subtract }, { "Num Del", Keys.Decimal }, { "Page Down", Keys.Next },
            { "Page Up", Keys.Prior }, { "Esc", Keys.Escape }, { "Backspace", Keys.Back }, { "Num Lock", Keys.NumLock },
            { "Scroll Lock", Keys.Scroll }, { "Caps Lock", Keys.Capital }
        };

        #endregion

        #region Methods

        /// <summary>
        /// Reads a combination written as parts joined by '+', in any case and with any spaces,
        /// e.g. "Ctrl + Alt + F5" or "shift+a", with the key names the options' hot key fields
        /// write (e.g. "Ctrl + Page Down", "Alt + Num +"). Unknown text gives an empty hot key.
        /// </summary>
        public static HotKey ParseHotKey(string text)
        {
            HotKey hotKey = new HotKey();
            if (string.IsNullOrWhiteSpace(text))
            {
                return hotKey;
            }
            // "Num +" holds the separator itself, so it is taken off before the split.
            text = text.TrimEnd();
            if (text.EndsWith("Num +", StringComparison.OrdinalIgnoreCase))
            {
                hotKey.Key = Keys.Add;
                text = text.Substring(0, text.Length - "Num +".Length);
            }
            foreach (string rawPart in text.Split('+'))
            {
                string part = rawPart.Trim();
                if (part.Length == 0)
                {
                    continue;
                }
                switch (part.ToLowerInvariant())
                {
                    case "ctrl":
                    case "control":
                        hotKey.Ctrl = true;
                        break;
                    case "alt":
                        hotKey.Alt = true;
                        break;
                    case "shift":
                        hotKey.Shift = true;
                        break;
                    case "win":
                    case "windows":
                        hotKey.Win = true;
                        break;
                    default:
                        Keys key;
                        if (part.Length == 1 && char.IsDigit(part[0]))
                        {
                            part = "D" + part;
                        }
                        else if (part.Length == 5 && part.StartsWith("Num ", StringComparison.OrdinalIgnoreCase) && char.IsDigit(part[4]))
                        {
                            part = "NumPad" + part[4];
                        }
                        if (s_KeyNames.TryGetValue(part, out key) || Enum.TryParse(part, true, out key))
                        {
                            hotKey.Key = key;
                        }
                        else
                        {
                            return new HotKey();
                        }
                        break;
                }
            }
            return hotKey;
        }

        /// <summary>
        /// True when both hot keys are set and name the same key and modifiers.
        /// </summary>
        public bool IsMatching(HotKey other)
        {
            return other != null && !IsEmpty && !other.IsEmpty && IsMatching(other.Key, other.Ctrl, other.Alt, other.Shift, other.Win);
        }

        /// <summary>
        /// True when this hot key is set and is the key the runtime's keyboard hook reports.
        /// </summary>
        public bool IsMatching(AutoMate.Interpreter.EventArguments.KeyEventArgs e)
        {
            return e != null && IsMatching(e.KeyData, e.IsCtrlDown, e.IsAltDown, e.IsShiftDown, e.IsWinDown);
        }

        /// <summary>
        /// True when this hot key is set and is the given key with exactly the given modifiers.
        /// </summary>
        public bool IsMatching(Keys key, bool ctrl, bool alt, bool shift, bool win)
        {
            return !IsEmpty && (key & Keys.KeyCode) == Key && ctrl == Ctrl && alt == Alt && shift == Shift && win == Win;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            if (IsEmpty)
            {
                return string.Empty;
            }
            string text = string.Empty;
            if (Ctrl) text += "Ctrl + ";
            if (Alt) text += "Alt + ";
            if (Shift) text += "Shift + ";
            if (Win) text += "Win + ";
            return text + Key;
        }

        #endregion
    }
}
