// Stand-in for Unity's UnityEngine.UI: Graphic, Image, Selectable, Button, Toggle, Slider, Scrollbar,
// GridLayoutGroup, RectOffset and GraphicRaycaster.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Here this is the Image on the same object, whereas Unity returns the target graphic as
        /// an Image, which may sit on another object.
        /// </summary>
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        private bool on;
        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => on = value;
    }

    public class Slider : Selectable
    {
        private float current, min, max = 1f;
        private bool whole;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();
        public float minValue { get => min; set { min = value; Set(current, true); } }
        public float maxValue { get => max; set { max = value; Set(current, true); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current, true); } }
        public float value { get => current; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = MathF.Round(v);
            if (v == current) return;
            current = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        private float current, handleSize = 0.2f;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();
        public float size { get => handleSize; set => handleSize = Mathf.Clamp01(value); }
        public float value { get => current; set { float v = Mathf.Clamp01(value); if (v == current) return; current = v; onValueChanged.Invoke(v); } }
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
    }

    public class GridLayoutGroup : Behaviour
    {
        private Vector2 cell = new Vector2(100, 100), space;
        private int count = 2;
        [NonSerialized] private bool dirty;
        public Vector2 cellSize { get => cell; set { cell = value; SetDirty(); } }
        public Vector2 spacing { get => space; set { space = value; SetDirty(); } }
        public int constraintCount { get => count; set { count = value; SetDirty(); } }
        public RectOffset padding { get; set; } = new RectOffset();

        internal override void OnComponentAdded() => SetDirty();

        // As the engine's layout rebuild, the children are placed at the end of the frame in which a setting changed.
        private void SetDirty()
        {
            if (dirty) return;
            dirty = true;
            EngineLoop.AtEndOfFrame(() => { dirty = false; if (this) Layout(); });
        }

        // Places the active children in rows of constraintCount cells from the upper left; the block is centred on
        // this object, shifted by the padding. Each child takes the cell size.
        private void Layout()
        {
            Transform[] children = transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
            // The column count is always constraintCount here, whereas Unity uses it only under a
            // fixed constraint; its default, Flexible, fits columns to the width.
            int columns = Math.Max(1, count), rows = (children.Length + columns - 1) / columns;
            float width = columns * cell.x + (columns - 1) * space.x, height = rows * cell.y + (rows - 1) * space.y;
            for (int i = 0; i < children.Length; i++)
            {
                // The block is centred on the object here, whereas Unity aligns it by
                // childAlignment (upper left by default) inside the padded rect.
                float x = -width / 2 + (i % columns) * (cell.x + space.x) + cell.x / 2 + (padding.left - padding.right) / 2f;
                float y = height / 2 - (i / columns) * (cell.y + space.y) - cell.y / 2 + (padding.bottom - padding.top) / 2f;
                children[i].localPosition = new Vector3(x, y, children[i].localPosition.z);
                if (children[i] is RectTransform rt) rt.sizeDelta = cell;
            }
        }
    }

    public class GraphicRaycaster : Behaviour
    {
        /// <summary>Adds every active graphic below this object whose rect holds the pointer, topmost (last drawn) first.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            foreach (Graphic g in GetComponentsInChildren<Graphic>().Reverse())
            {
                if (!g.enabled || !(g.transform is RectTransform rt)) continue;
                Vector2 d = eventData.position - (Vector2)rt.position;
                // Rects count as centred on the position, and raycastTarget and canvas sorting are
                // not checked here, unlike Unity.
                if (Math.Abs(d.x) <= Math.Abs(rt.sizeDelta.x * rt.localScale.x) / 2 && Math.Abs(d.y) <= Math.Abs(rt.sizeDelta.y * rt.localScale.y) / 2)
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
