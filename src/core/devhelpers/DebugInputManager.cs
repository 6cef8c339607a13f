using UnityEngine;
using System.Collections.Generic;

public class DebugInputManager : MonoBehaviour {

    public static bool debugInputEnabled = true;

    private class DebugKeyRegistree {
        public System.Type type;
        public string usageDescription;
        public DebugKeyRegistree(System.Type t, string desc) {
            type = t;
            usageDescription = desc;
        }
        public override string ToString() {
            return type + " (" + usageDescription + ")";
        }
    }

    private static Dictionary<KeyCode, DebugKeyRegistree> keyCodeMappings = new Dictionary<KeyCode, DebugKeyRegistree>();
    private static Dictionary<KeyCode, Dictionary<KeyCode, DebugKeyRegistree>> keyCodeModifierMappings = new Dictionary<KeyCode, Dictionary<KeyCode, DebugKeyRegistree>>();

    /// <summary>
    /// Request access to debug keys. If the Debug Keys are not free, this function will return false and register an error.
    /// </summary>
    /// <param name="keyCode">The desired debug key.</param>
    /// <param name="caller">The caller. Will be used for logging.</param>
    /// <param name="usageDescription">Optional usage description. Will be logged by PrintRegisteredDebugKeys.</param>
    /// <returns>True if no conflicts were detected.</returns>
    public static bool RequestKeyCode(KeyCode keyCode, Component caller, string usageDescription = "N/A") {
        return RequestKeyCode(keyCode, caller, null, usageDescription);
    }

    /// <summary>
    /// Request access to debug keys. If the Debug Keys are not free, this function will return false and register an error.
    /// </summary>
    /// <param name="keyCode">The desired debug key.</param>
    /// <param name="caller">The caller. Will be used for logging.</param>
    /// <param name="modifier">Optional key modifier. Pass Keycode.None to deactivate.</param>
    /// <param name="usageDescription">Optional usage description. Will be logged by PrintRegisteredDebugKeys.</param>
    /// <returns>True if no conflicts were detected.</returns>
    public static bool RequestKeyCode(KeyCode keyCode, Component caller, KeyCode? modifier, string usageDescription = "N/A") {
        if (!Settings.GetBoolDefault("pollen_p_debug_keys", false)) {
            debugInputEnabled = false;
            return true;
        }
        if (modifier == null) {
            // Regular combination keycode
            if (KeyAlreadyMappedForType(keyCode, caller.GetType())) // ok, key already mapped to this type! Do nothing.
                return true;
            if (keyCodeMappings.ContainsKey(keyCode)) { // ERROR! Key already mapped to another type!
                DebugKeyRegistree existingKeyCode = keyCodeMappings[keyCode];
                Debug.LogError("'" + caller.gameObject + "." + caller.name + "' requested key " + keyCode + " but it's already used by type '" + existingKeyCode.type + "'. Usage: " + existingKeyCode.usageDescription);
                return false;
            }
            keyCodeMappings[keyCode] = new DebugKeyRegistree(caller.GetType(), usageDescription);
        } else {
            if (KeyAlreadyMappedForType(keyCode, (KeyCode)modifier, caller.GetType())) // ok, key already mapped to this type! Do nothing.
                return true;
            if (keyCodeModifierMappings.ContainsKey(modifier.Value) && keyCodeModifierMappings[modifier.Value].ContainsKey(keyCode)) { // ERROR! Modifier + Key already mapped to another type!
                DebugKeyRegistree existingKeyCode = keyCodeModifierMappings[modifier.Value][keyCode];
                Debug.LogError("'" + caller.gameObject + "." + caller.name + "' requested key " + modifier + "+" + keyCode + " but it's already used by type '" + existingKeyCode.type + "'. Usage: " + existingKeyCode.usageDescription);
                return false;
            }
            if (!keyCodeModifierMappings.ContainsKey(modifier.Value))
                keyCodeModifierMappings[modifier.Value] = new Dictionary<KeyCode, DebugKeyRegistree>();
            keyCodeModifierMappings[modifier.Value][keyCode] = new DebugKeyRegistree(caller.GetType(), usageDescription);
        }
        return true;
    }

    private static bool KeyAlreadyMappedForType(KeyCode kc, System.Type requester) {
        return keyCodeMappings.ContainsKey(kc) && keyCodeMappings[kc].type.Equals(requester);
    }

    private static bool KeyAlreadyMappedForType(KeyCode kc, KeyCode modifier, System.Type requester) {
        return keyCodeModifierMappings.ContainsKey(modifier) && keyCodeModifierMappings[modifier].ContainsKey(kc) && keyCodeModifierMappings[modifier][kc].type.Equals(requester);
    }

    public static bool GetKey(KeyCode kc, Component caller, KeyCode? modifier = null) {
        if (!debugInputEnabled)
            return false;
        if (!CheckCaller(modifier, kc, caller))
            return false;
        return (modifier == null || Input.GetKey((KeyCode)modifier)) && Input.GetKey(kc);
    }

    public static bool GetKeyDown(KeyCode kc, Component caller, KeyCode? modifier = null) {
        if (!debugInputEnabled)
            return false;
        return (modifier == null || Input.GetKey((KeyCode)modifier)) && Input.GetKeyDown(kc);
    }

    public static void PrintRegisteredDebugKeys() {
        foreach (var item in keyCodeMappings.Keys)
            Debug.Log(item + ": " + keyCodeMappings[item]);
        foreach (var modifier in keyCodeModifierMappings.Keys)
            foreach (var item in keyCodeModifierMappings[modifier].Keys)
                Debug.Log(modifier + "+" + item + ": " + keyCodeModifierMappings[modifier][item]);
    }

    private static bool CheckCaller(KeyCode? modifier, KeyCode kc, Component caller) {
        bool valid = false;
        if (modifier == null)
            valid = keyCodeMappings.ContainsKey(kc) && keyCodeMappings[kc].type == caller.GetType();
        else
            valid = keyCodeModifierMappings.ContainsKey(modifier.Value) && keyCodeModifierMappings[modifier.Value].ContainsKey(kc) && keyCodeModifierMappings[modifier.Value][kc].type == caller.GetType();

        if (!valid)
            Debug.LogError("'" + caller.gameObject.name + "." + caller.name + "' has not registered keycodes properly: " + (modifier == null ? "" : modifier.Value + "+") + kc);
        return valid;
    }

}
