/*
 * Builds, from allowed hotkey strings, a per-key table of permitted modifier sets, then answers at
 * run time whether a key code plus the live key state is allowed. The constructor parses each
 * token through KeyTable.TryParseCombo and records it as one bit, and Matches rebuilds the current
 * modifier mask from a shared key-state array and tests that bit.
 */
using System.Collections.Generic;

namespace Codes
{
    /// <summary>
    /// 高性能按键匹配器
    /// 预解析所有允许的 token，运行时 O(1) 直接查表匹配
    /// </summary>
    public sealed class ComboSet
    {
        // 每个 VK 允许的修饰键组合位图（位序号为修饰键掩码：bit0=Ctrl, bit1=Shift, bit2=Alt, bit3=Win）
        private readonly ushort[] mods = new ushort[256];
        private readonly int count;
        public ComboSet(IEnumerable<string> allowTokens)
        {
            if (allowTokens == null) return;
            foreach (var token in allowTokens)
            {
                Size combo;
                if (!KeyTable.TryParseCombo(token, out combo)) continue;
                // Width is the key code and Height the modifier mask (0 to 15), so each key gets a
                // 16-bit set of exact modifier combinations; e.g. "Ctrl+Shift+A" sets bit 3 of
                // mods[0x41].
                mods[combo.Width] |= (ushort)(1 << combo.Height);
                // Every parsed token is counted, so a repeated token counts twice.
                count++;
            }
        }
        public static readonly ComboSet Empty = new ComboSet(null);

        public int Count { get { return count; } }
        /// <summary>
        /// Reports whether any combination with this key is allowed, whatever the modifiers; codes
        /// outside 0 to 255 give false.
        /// </summary>
        public bool Contains(int vk)
        {
            return vk >= 0 && vk < 256 && mods[vk] != 0;
        }

        // 检查指定 VK 是否在该规则的允许范围内（运行时，O(1)）
        // bit0=Ctrl, bit1=Shift, bit2=Alt, bit3=Win
        public bool Matches(int vk, bool[] downMask)
        {
            if (downMask == null || vk < 0 || vk >= 256) return false;
            ushort mask = mods[vk];
            if (mask == 0) return false;
            int current = 0;
            // A modifier counts as held when its generic code or either left/right code is down;
            // Volatile.Read makes updates to the array from another thread visible, and the array
            // must reach index 0xA5.
            if (System.Threading.Volatile.Read(ref downMask[0x11]) ||
                System.Threading.Volatile.Read(ref downMask[0xA2]) ||
                System.Threading.Volatile.Read(ref downMask[0xA3]))
                current |= KeyTable.CtrlFlag;
            if (System.Threading.Volatile.Read(ref downMask[0x10]) ||
                System.Threading.Volatile.Read(ref downMask[0xA0]) ||
                System.Threading.Volatile.Read(ref downMask[0xA1]))
                current |= KeyTable.ShiftFlag;
            if (System.Threading.Volatile.Read(ref downMask[0x12]) ||
                System.Threading.Volatile.Read(ref downMask[0xA4]) ||
                System.Threading.Volatile.Read(ref downMask[0xA5]))
                current |= KeyTable.AltFlag;
            if (System.Threading.Volatile.Read(ref downMask[0x5B]) ||
                System.Threading.Volatile.Read(ref downMask[0x5C]))
                current |= KeyTable.WinFlag;
            // Only the exact held set is accepted: with just Ctrl+A allowed (bit 1), holding Ctrl
            // and Shift gives current 3, bit 3 is clear, so this returns false.
            return (mask & (1 << current)) != 0;
        }
    }
}
