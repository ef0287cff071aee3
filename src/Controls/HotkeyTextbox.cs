/*
 * Turns key presses into a readable hotkey string such as "Ctrl + S" in the box's Text.
 * OnPreviewKeyDown records the modifiers and main key in m_ModifierKeys and m_PressedKey, then
 * calls FormatHotkeyDown. OnPreviewKeyUp may set m_Reset and calls FormatHotkeyUp. m_Reset makes
 * the next key down start a fresh combination, and both handlers mark every key event handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AutoMate.TaskBuilder.Controls
{
    public class HotkeyTextbox : TextBox
    {
        /// <summary>
        /// Modifier set of the current combination; it survives key ups until a reset.
        /// </summary>
        private ModifierKeys m_ModifierKeys;
        /// <summary>
        /// Main key of the combination; it stays None until a non-modifier key arrives.
        /// </summary>
        private Key m_PressedKey = Key.None;
        /// <summary>
        /// Display names for keys whose enum names read poorly; any other key shows its Key enum
        /// name.
        /// </summary>
        private Dictionary<Key, string> m_KeyMappings;
        /// <summary>
        /// Starts true so the first key down clears any state.
        /// </summary>
        private bool m_Reset = true;

        public HotkeyTextbox()
        {
            this.ContextMenu = null;
            InitKeyMappings();
        }

        void InitKeyMappings()
        {
            m_KeyMappings = new Dictionary<Key, string>();
            m_KeyMappings.Add(Key.D0, "0");
            m_KeyMappings.Add(Key.D1, "1");
            m_KeyMappings.Add(Key.D2, "2");
            m_KeyMappings.Add(Key.D3, "3");
            m_KeyMappings.Add(Key.D4, "4");
            m_KeyMappings.Add(Key.D5, "5");
            m_KeyMappings.Add(Key.D6, "6");
            m_KeyMappings.Add(Key.D7, "7");
            m_KeyMappings.Add(Key.D8, "8");
            m_KeyMappings.Add(Key.D9, "9");
            m_KeyMappings.Add(Key.OemComma, ",");
            m_KeyMappings.Add(Key.OemPeriod, ".");
            m_KeyMappings.Add(Key.Oem2, "/");
            m_KeyMappings.Add(Key.Oem1, ";");
            m_KeyMappings.Add(Key.Oem7, "'");
            m_KeyMappings.Add(Key.Oem4, "[");
            m_KeyMappings.Add(Key.Oem6, "]");
            m_KeyMappings.Add(Key.Oem5, "\\");
            m_KeyMappings.Add(Key.Oem3, "`");
            m_KeyMappings.Add(Key.OemMinus, "-");
            m_KeyMappings.Add(Key.OemPlus, "=");
            m_KeyMappings.Add(Key.NumPad0, "Num 0");
            m_KeyMappings.Add(Key.NumPad1, "Num 1");
            m_KeyMappings.Add(Key.NumPad2, "Num 2");
            m_KeyMappings.Add(Key.NumPad3, "Num 3");
            m_KeyMappings.Add(Key.NumPad4, "Num 4");
            m_KeyMappings.Add(Key.NumPad5, "Num 5");
            m_KeyMappings.Add(Key.NumPad6, "Num 6");
            m_KeyMappings.Add(Key.NumPad7, "Num 7");
            m_KeyMappings.Add(Key.NumPad8, "Num 8");
            m_KeyMappings.Add(Key.NumPad9, "Num 9");
            m_KeyMappings.Add(Key.Divide, "Num /");
            m_KeyMappings.Add(Key.Multiply, "Num *");
            m_KeyMappings.Add(Key.Subtract, "Num -");
            m_KeyMappings.Add(Key.Add, "Num +");
            m_KeyMappings.Add(Key.Decimal, "Num Del");
            m_KeyMappings.Add(Key.Next, "Page Down");
            m_KeyMappings.Add(Key.Prior, "Page Up");
            m_KeyMappings.Add(Key.Escape, "Esc");
            m_KeyMappings.Add(Key.Back, "Backspace");
            m_KeyMappings.Add(Key.NumLock, "Num Lock");
            m_KeyMappings.Add(Key.Scroll, "Scroll Lock");
            m_KeyMappings.Add(Key.Capital, "Caps Lock");
        }

        /// <summary>
        /// Builds the text shown while keys are held. ModifierKeys.ToString gives comma-separated
        /// names; Control becomes "Ctrl + ", None is skipped, and the main key is appended. Ctrl
        /// with D1 shows "Ctrl + 1".
        /// </summary>
        private void FormatHotkeyDown()
        {
            String[] modKeys = m_ModifierKeys.ToString().Split(',');
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < modKeys.Length; i++)
            {
                if (modKeys[i].Trim() == "Control")
                {
                    sb.Append("Ctrl + ");
                }
                else if (modKeys[i].Trim() != "None")
                {
                    sb.Append(modKeys[i] + " + ");
                }
            }

            if (m_PressedKey != Key.None)
            {
                if (m_KeyMappings.ContainsKey(m_PressedKey)) sb.Append(m_KeyMappings[m_PressedKey]);
                else sb.Append(m_PressedKey.ToString());
            }

            // An empty result, or the bare "Alt + " prefix, shows "None" and drops the stored key,
            // so Alt held by itself forms no hotkey.
            if (sb.Length > 0 && sb.ToString() != string.Format("{0} + ", ModifierKeys.Alt))
            {
                Text = sb.ToString();
            }
            else
            {
                Text = "None";
                m_PressedKey = Key.None;
            }
        }

        /// <summary>
        /// Text shown on key up: the modifier prefix appears only with a stored main key, so
        /// releasing after holding Ctrl alone shows "None" rather than "Ctrl + ".
        /// </summary>
        private void FormatHotkeyUp()
        {
            String[] modKeys = m_ModifierKeys.ToString().Split(',');
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < modKeys.Length; i++)
            {
                if (modKeys[i].Trim() == "Control")
                {
                    sb.Append("Ctrl + ");
                }
                else if (modKeys[i].Trim() != "None")
                {
                    sb.Append(modKeys[i] + " + ");
                }
            }

            if (m_PressedKey != Key.None)
            {
                if (m_KeyMappings.ContainsKey(m_PressedKey)) sb.Append(m_KeyMappings[m_PressedKey]);
                else sb.Append(m_PressedKey.ToString());

                Text = sb.ToString();
            }
            else
            {
                Text = "None";
            }
        }
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            switch (e.Key)
            {
                // A plain Tab is left alone on release, because its key down already moved focus.
                case Key.Tab:
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.None)
                    {
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        break;
                    }
                case Key.None:
                case Key.LWin:
                case Key.RWin:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.System:
                    // Releasing a modifier ends the combination: the text stays, but the next key
                    // down clears the stored keys.
                    m_Reset = true;
                    break;
                default:
                    break;
            }

            FormatHotkeyUp();

            e.Handled = true;
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Clears the stored combination once, after a modifier release or after a numpad,
            // function or Num Lock key.
            if (m_Reset)
            {
                m_PressedKey = Key.None;
                m_ModifierKeys = ModifierKeys.None;
                m_Reset = false;
            }

            // While any modifier is held it replaces the stored set, so pressing Ctrl then Shift
            // stores both.
            if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
            {
                m_ModifierKeys = e.KeyboardDevice.Modifiers;
            }
            else
            {
                switch (e.Key)
                {
                    // A plain Tab moves focus instead of becoming a hotkey.
                    case Key.Tab:
                        e.Handled = true;
                        MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        return;
                    case Key.NumPad0:
                    case Key.NumPad1:
                    case Key.NumPad2:
                    case Key.NumPad3:
                    case Key.NumPad4:
                    case Key.NumPad5:
                    case Key.NumPad6:
                    case Key.NumPad7:
                    case Key.NumPad8:
                    case Key.NumPad9:
                    case Key.Multiply:
                    case Key.Add:
                    case Key.Subtract:
                    case Key.Decimal:
                    case Key.Divide:
                    case Key.F1:
                    case Key.F2:
                    case Key.F3:
                    case Key.F4:
                    case Key.F5:
                    case Key.F6:
                    case Key.F7:
                    case Key.F8:
                    case Key.F9:
                    case Key.F10:
                    case Key.F11:
                    case Key.F12:
                    case Key.F13:
                    case Key.F14:
                    case Key.F15:
                    case Key.F16:
                    case Key.F17:
                    case Key.F18:
                    case Key.F19:
                    case Key.F20:
                    case Key.F21:
                    case Key.F22:
                    case Key.F23:
                    case Key.F24:
                    case Key.NumLock:
                        // These keys form a complete hotkey alone: modifiers are cleared and the
                        // next key down starts fresh.
                        m_ModifierKeys = ModifierKeys.None;
                        m_Reset = true;
                        break;
                    default:
                        // Any other key pressed without modifiers is stored with Alt, so A alone
                        // shows "Alt + A". F10 alone, which WPF reports as a system key, keeps no
                        // modifier.
                        if (e.SystemKey == Key.F10)
                        {
                            m_ModifierKeys = ModifierKeys.None;
                        }
                        else
                        {
                            m_ModifierKeys = ModifierKeys.Alt;
                        }
                        break;
                }
            }

            // With Alt held, or for F10, WPF puts the real key in SystemKey; the Alt keys
            // themselves are never stored as the main key.
            if (e.SystemKey != Key.None)
            {
                switch (e.SystemKey)
                {
                    case Key.LeftAlt:
                    case Key.RightAlt:
                    case Key.System:
                        break;
                    default:
                        m_PressedKey = e.SystemKey;
                        break;
                }
            }
            else
            {
                // Modifier and Windows keys alone never become the main key, so only modifiers
                // show until another key is pressed.
                switch (e.Key)
                {
                    case Key.None:
                    case Key.LWin:
                    case Key.RWin:
                    case Key.LeftShift:
                    case Key.RightShift:
                    case Key.LeftCtrl:
                    case Key.RightCtrl:
                    case Key.LeftAlt:
                    case Key.RightAlt:
                    case Key.System:
                        break;
                    default:
                        m_PressedKey = e.Key;
                        break;
                }
            }

            FormatHotkeyDown();

            e.Handled = true;
        }
    }
}
