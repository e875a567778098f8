// Builders for the objects the scenes' scripts look up: plain UI controls with their wiring, blank placeholder
// art, and the serialized fields, set as the engine's scene loader would.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Ui
{
    public static GameObject Node(string name, Transform parent = null, string tag = null, bool active = true)
    {
        // The RectTransform is given at creation, so UI components added later lay out inside it.
        var go = new GameObject(name, typeof(RectTransform));
        if (tag != null) go.tag = tag;
        // worldPositionStays false keeps the node's local position, rotation and scale rather than
        // its world placement.
        if (parent != null) go.transform.SetParent(parent, false);
        // Deactivation comes after parenting; a component added later to an inactive node delays
        // its Awake until the node is activated.
        if (!active) go.SetActive(false);
        return go;
    }

    public static T Node<T>(string name, Transform parent = null, string tag = null, bool active = true) where T : Component =>
        Node(name, parent, tag, active).AddComponent<T>();

    public static TextMeshProUGUI Text(string name, Transform parent, string text = "", string tag = null)
    {
        var label = Node<TextMeshProUGUI>(name, parent, tag);
        label.text = text;
        return label;
    }

    public static Button Button(string name, Transform parent, UnityAction onClick, string tag = null)
    {
        var button = Node<Button>(name, parent, tag);
        // The button gets an Image on its own object; no sprite is set on it here.
        button.gameObject.AddComponent<Image>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    public static Toggle Toggle(string name, Transform parent, bool isOn, UnityAction<bool> onChanged = null)
    {
        var toggle = Node<Toggle>(name, parent);
        // isOn is set before the listener is added, so the starting state does not call onChanged.
        toggle.isOn = isOn;
        if (onChanged != null) toggle.onValueChanged.AddListener(onChanged);
        return toggle;
    }

    public static Slider Slider(string name, Transform parent, float min, float max, float value, UnityAction<float> onChanged = null, bool wholeNumbers = true)
    {
        var slider = Node<Slider>(name, parent);
        // wholeNumbers, then min and max, come before value, so the value is rounded and clamped
        // against the final range. Setting value first would clamp it to the default 0 to 1 range,
        // turning 50 into 1.
        slider.wholeNumbers = wholeNumbers;
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
        if (onChanged != null) slider.onValueChanged.AddListener(onChanged);
        return slider;
    }

    public static TMP_Dropdown Dropdown(string name, Transform parent, string[] options, UnityAction<int> onChanged = null)
    {
        var dropdown = Node<TMP_Dropdown>(name, parent);
        // Only the option list is replaced; the selected index is left unchanged.
        dropdown.options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
        if (onChanged != null) dropdown.onValueChanged.AddListener(onChanged);
        return dropdown;
    }

    public static Image Image(string name, Transform parent, string tag = null, bool active = true)
    {
        var image = Node<Image>(name, parent, tag, active);
        // The sprite takes the object's name, so code that reads sprite names sees the object's
        // name.
        image.sprite = Sprite(name);
        return image;
    }

    /// <summary>Blank placeholder art.</summary>
    public static Sprite Sprite(string name, int size = 64)
    {
        // The sprite covers the whole texture and pivots on its centre.
        Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(size, size), new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    public static Texture2D Texture(string name) { var texture = new Texture2D(32, 32); texture.name = name; return texture; }
    public static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>Sets a serialized field (private ones too), as the scene loader does before Awake.</summary>
    public static T Set<T>(this T target, string field, object value)
    {
        // The search climbs from the runtime type through each base class because DeclaredOnly
        // looks only at fields declared on that exact type; without the climb, private fields of a
        // base class would not be found. The nearest declaring type wins.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            // If no plain field matches, the compiler's backing-field name for an auto-property of
            // that name is tried, so serialized auto-properties can be set too.
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                ?? t.GetField($"<{field}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f == null) continue;
            // FieldInfo.SetValue throws ArgumentException when value does not fit the field's
            // type.
            f.SetValue(target, value);
            return target;
        }
        // Reached only when no type in the chain has the field or backing field.
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
