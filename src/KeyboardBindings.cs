/*
 * Stores two key slots for each of seven actions in one flat array. Slot 0 is a required primary
 * key and slot 1 is optional. TrySet and TryLoad both reject codes that are not keyboard keys and
 * any key bound in two slots. ToJson and TryLoad round-trip the keys as ints under schema 1.
 */
using System;
using UnityEngine;

namespace RalbeLor {
    public enum KeyboardAction { Up, Down, Left, Right, Action, Pause, ResetPractice }

    /// <summary>
    /// JsonUtility shape: Keys holds the raw KeyCode ints in slot order.
    /// </summary>
    [Serializable] internal sealed class KeyboardBindingsData {
        public int Schema;
        public int[] Keys;
    }

    public sealed class KeyboardBindings {
        private const int ActionCount=7;
        private const int SlotCount=2;
        /// <summary>
        /// Index is action times two plus slot, so Pause slot 1 is 5*2+1 = 11.
        /// </summary>
        private readonly KeyCode[] keys=new KeyCode[ActionCount*SlotCount];

        public KeyboardBindings() { ResetDefaults(); }
        public KeyCode Get(KeyboardAction action,int slot = 0) {
            if(!ValidAddress(action,slot)) throw new ArgumentOutOfRangeException();
            return keys[(int)action*SlotCount+slot];
        }
        /// <summary>
        /// Returns a German message in error. The duplicate check skips the target slot, so setting
        /// a slot to the key it already has succeeds. Slot 1 may be cleared with None.
        /// </summary>
        public bool TrySet(KeyboardAction action,int slot,KeyCode key,out string error) {
            error=null;
            if(!ValidAddress(action,slot)) { error="Aktion oder Tastenplatz ist ungültig."; return false; }
            if(!IsKeyboardKey(key)&&key!=KeyCode.None) { error="Taste ist keine gültige Tastaturtaste."; return false; }
            if(slot==0&&key==KeyCode.None) { error="Primärtaste darf nicht leer sein."; return false; }
            if(key!=KeyCode.None) for(int i=0;i<keys.Length;i++)
                if(i!=(int)action*SlotCount+slot&&keys[i]==key) { error="Taste ist bereits belegt: "+Label((KeyboardAction)(i/SlotCount))+"."; return false; }
            keys[(int)action*SlotCount+slot]=key;
            return true;
        }
        public void ResetDefaults() {
            // Pairs per action in enum order: WASD with the arrow keys, Space for Action, Escape
            // for Pause and R for reset, with slot 1 empty for the last three.
            Array.Copy(new KeyCode[] {
                KeyCode.W,KeyCode.UpArrow,KeyCode.S,KeyCode.DownArrow,KeyCode.A,
                KeyCode.LeftArrow,KeyCode.D,KeyCode.RightArrow,KeyCode.Space,KeyCode.None,
                KeyCode.Escape,KeyCode.None,KeyCode.R,KeyCode.None },keys,keys.Length);
        }
        public string ToJson() => JsonUtility.ToJson(new KeyboardBindingsData {
            Schema=1, Keys=Array.ConvertAll(keys,value=>(int)value)});
        public static bool TryLoad(string json,out KeyboardBindings bindings) {
            // On every false return, bindings holds fresh defaults, so callers can still use it.
            bindings=new KeyboardBindings();
            try {
                if(string.IsNullOrEmpty(json)) return false;
                KeyboardBindingsData data=JsonUtility.FromJson<KeyboardBindingsData>(json);
                // The saved key count must be ActionCount times SlotCount.
                if(data==null||data.Schema!=1||data.Keys==null||data.Keys.Length!=ActionCount*SlotCount) return false;
                var loaded=new KeyboardBindings();
                for(int i=0;i<data.Keys.Length;i++) {
                    KeyCode key=(KeyCode)data.Keys[i];
                    // Even indexes are primary slots, which must not be empty.
                    if(i%SlotCount==0&&key==KeyCode.None) return false;
                    if(key!=KeyCode.None&&!IsKeyboardKey(key)) return false;
                    if(key!=KeyCode.None)
                        for(int j=0;j<i;j++) if(data.Keys[j]==data.Keys[i]) return false;
                    loaded.keys[i]=key;
                }
                bindings=loaded;
                return true;
            } catch { return false; }
        }
        public static bool IsKeyboardKey(KeyCode key) {
            int value=(int)key;
            // Excludes None (0), codes from Mouse0 upward, which are mouse and joystick codes, and
            // ints that are not defined KeyCode members, which matters for loaded data.
            return value>0&&value<(int)KeyCode.Mouse0&&Enum.IsDefined(typeof(KeyCode),key);
        }
        private static bool ValidAddress(KeyboardAction action,int slot) =>
            (int)action>=0&&(int)action<ActionCount&&slot>=0&&slot<SlotCount;
        private static string Label(KeyboardAction action) {
            switch(action) {
            case KeyboardAction.Up:return "Hoch";
            case KeyboardAction.Down:return "Runter";
            case KeyboardAction.Left:return "Links";
            case KeyboardAction.Right:return "Rechts";
            case KeyboardAction.Action:return "Aktion";
            case KeyboardAction.Pause:return "Pause";
            // Also covers ResetPractice.
            default:return "Training zurücksetzen";
            }
        }
    }
}
