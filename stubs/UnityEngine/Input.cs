// Stand-in of the Unity engine: the input system's devices, actions, .inputactions assets and PlayerInput
// with its Send Messages behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        public string name { get; }
        /// <summary>The layout that binding paths name, as in "&lt;Gamepad&gt;/start".</summary>
        public string layout { get; }
        public InputDevice(string name = "Gamepad", string layout = "Gamepad") { this.name = name; this.layout = layout; }
        public override string ToString() => name;
    }

    public class InputControl
    {
        public InputDevice device { get; }
        internal InputControl(InputDevice device) { this.device = device; }
    }

    public class InputValue
    {
        readonly object value;
        internal InputValue(object value) { this.value = value; }
        /// <summary>
        /// A stored value of another type reads as default here, whereas Unity's InputValue.Get
        /// throws InvalidOperationException.
        /// </summary>
        public T Get<T>() where T : struct => value is T t ? t : default;
    }

    public class InputAction
    {
        public string name { get; }
        internal string type = "Button", interactions;
        internal readonly List<string> bindings = new List<string>();
        internal PlayerInput owner;
        object value;

        public event Action<CallbackContext> performed;
        public bool enabled { get; private set; }

        public InputAction(string name = null, string binding = null, string interactions = null)
        {
            this.name = name;
            this.interactions = interactions ?? "";
            if (binding != null) bindings.Add(binding);
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputRouting.enabled.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            InputRouting.enabled.Remove(this);
        }

        /// <summary>
        /// The same rule as InputValue.Get applies: a value of another type reads as default
        /// instead of throwing as in Unity.
        /// </summary>
        public T ReadValue<T>() where T : struct => value is T t ? t : default;

        /// <summary>Performed when the control leaves its rest value; on every change for pass-through actions
        /// and for a press-and-release interaction. PlayerInput also hears a value action's return to rest.</summary>
        internal void Change(InputControl control, object v)
        {
            value = v;
            bool actuated = v is Vector2 s ? s.magnitude > 0 : Convert.ToSingle(v) != 0;
            bool isPerformed = actuated || type == "PassThrough" || interactions.Contains("behavior=2");
            if (isPerformed) performed?.Invoke(new CallbackContext(this, control));
            if (owner != null && (isPerformed || type == "Value")) owner.Send(name, v);
        }

        internal InputAction Copy()
        {
            var copy = new InputAction(name, null, interactions) { type = type };
            copy.bindings.AddRange(bindings);
            return copy;
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputControl control) { this.action = action; this.control = control; }
            public InputAction action { get; }
            public InputControl control { get; }
            public T ReadValue<T>() where T : struct => action.ReadValue<T>();
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputAction> actions = new List<InputAction>();

        /// <summary>
        /// Only action names are matched, case-insensitively, whereas Unity also accepts an action
        /// ID or a "map/action" name here.
        /// </summary>
        public InputAction this[string actionName] =>
            actions.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase)) ?? throw new KeyNotFoundException(actionName);

        /// <summary>Reads a Unity .inputactions file: its maps' actions and their bindings.</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using JsonDocument doc = JsonDocument.Parse(json);
            asset.name = Text(doc.RootElement, "name");
            foreach (JsonElement map in doc.RootElement.GetProperty("maps").EnumerateArray())
            {
                var mapActions = map.GetProperty("actions").EnumerateArray()
                    .Select(a => new InputAction(Text(a, "name"), null, Text(a, "interactions")) { type = Text(a, "type") }).ToList();
                foreach (JsonElement b in map.GetProperty("bindings").EnumerateArray())
                {
                    InputAction action = mapActions.First(a => a.name == Text(b, "action"));
                    action.bindings.Add(Text(b, "path"));
                    action.interactions += Text(b, "interactions");
                }
                asset.actions.AddRange(mapActions);
            }
            return asset;
        }

        static string Text(JsonElement e, string property) => e.TryGetProperty(property, out JsonElement v) ? v.GetString() : "";

        internal InputActionAsset Copy()
        {
            var copy = CreateInstance<InputActionAsset>();
            copy.name = name;
            copy.actions.AddRange(actions.Select(a => a.Copy()));
            return copy;
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        InputDevice device;

        /// <summary>
        /// controlScheme is ignored here, whereas Unity uses it to pick the player's control
        /// scheme. A null device lets this player hear every device.
        /// </summary>
        public static PlayerInput Instantiate(GameObject prefab, string controlScheme = null, InputDevice pairWithDevice = null)
        {
            PlayerInput input = UnityEngine.Object.Instantiate(prefab).GetComponent<PlayerInput>();
            input.device = pairWithDevice;
            return input;
        }

        // Each player gets its own copy of the actions, heard only from its paired device.
        void Awake()
        {
            if (actions == null) return;
            actions = actions.Copy();
            foreach (InputAction a in actions.actions) a.owner = this;
        }

        void OnEnable() { actions?.actions.ForEach(a => a.Enable()); }
        void OnDisable() { actions?.actions.ForEach(a => a.Disable()); }

        internal bool Hears(InputDevice d) => device == null || device == d;

        /// <summary>Send Messages: On&lt;Action&gt;(InputValue) to the scripts of this object.</summary>
        internal void Send(string action, object value) => Engine.SendToScripts(gameObject, "On" + action, new InputValue(value));
    }

    internal static class InputRouting
    {
        internal static readonly List<InputAction> enabled = new List<InputAction>();

        /// <summary>Fires, in the order they were enabled, the enabled actions bound to the control's path.</summary>
        internal static void Set(InputDevice device, string control, object value)
        {
            string path = "<" + device.layout + ">/" + control;
            foreach (InputAction a in enabled.ToList())
                if (a.enabled && (a.owner == null || a.owner.Hears(device)) && a.bindings.Any(b => string.Equals(b, path, StringComparison.OrdinalIgnoreCase)))
                    a.Change(new InputControl(device), value);
        }
    }
}
