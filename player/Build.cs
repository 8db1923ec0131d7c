// Small builders for the scenes made in code: objects with components under a parent, world-space canvases and
// UI controls with real rect sizes and places, wired with persistent listeners as a scene wires them, and blank
// stand-ins for the art that is not here (sprites, meshes, materials, audio clips).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Build
{
    public static readonly Color Panel = new Color(0.1f, 0.1f, 0.15f, 0.85f);
    public static readonly Color Control = new Color(0.85f, 0.85f, 0.85f, 1f);

    // An object under a parent at a local position, with its components.
    public static GameObject Go(string name, Transform parent, Vector3 localPosition, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    public static GameObject Go(string name, Transform parent, params System.Type[] components)
    {
        return Go(name, parent, Vector3.zero, components);
    }

    public static T Add<T>(string name, Transform parent) where T : Component
    {
        return Go(name, parent, typeof(T)).GetComponent<T>();
    }

    // A UI object: its rectangle is w x h around its local position (x, y).
    public static RectTransform Ui(string name, Transform parent, float x, float y, float w, float h, params System.Type[] components)
    {
        var types = new List<System.Type>(components);
        types.Insert(0, typeof(RectTransform));
        var rt = (RectTransform)Go(name, parent, new Vector3(x, y, 0f), types.ToArray()).transform;
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    // A world-space canvas (1 unit = scale metres), with a gaze raycaster when the gaze must reach it.
    public static Canvas Canvas(string name, Transform parent, Vector3 localPosition, Quaternion localRotation, float scale, float w, float h, bool gaze = true)
    {
        var rt = gaze ? Ui(name, parent, 0f, 0f, w, h, typeof(Canvas), typeof(GazeRaycaster)) : Ui(name, parent, 0f, 0f, w, h, typeof(Canvas));
        rt.localPosition = localPosition;
        rt.localRotation = localRotation;
        rt.localScale = Vector3.one * scale;
        return rt.GetComponent<Canvas>();
    }

    // A UI rectangle facing away from the viewer looks at it: this turns a board at `position` to be read from `viewer`.
    public static Quaternion Facing(Vector3 position, Vector3 viewer)
    {
        Vector3 away = position - viewer;
        away.y = 0f;
        return Quaternion.LookRotation(away.normalized, Vector3.up);
    }

    public static Image Image(string name, Transform parent, float x, float y, float w, float h, Color color)
    {
        var image = Ui(name, parent, x, y, w, h, typeof(Image)).GetComponent<Image>();
        image.color = color;
        return image;
    }

    // A background image, a little behind the controls drawn over it.
    public static Image Background(string name, Transform parent, float x, float y, float w, float h, Color color)
    {
        var image = Image(name, parent, x, y, w, h, color);
        image.transform.localPosition += new Vector3(0f, 0f, 2f);
        return image;
    }

    public static Text Text(string name, Transform parent, float x, float y, float w, float h, string text)
    {
        var label = Ui(name, parent, x, y, w, h, typeof(Text)).GetComponent<Text>();
        label.text = text;
        label.raycastTarget = false;
        return label;
    }

    public static TextMeshProUGUI Tmp(string name, Transform parent, float x, float y, float w, float h, string text)
    {
        var label = Ui(name, parent, x, y, w, h, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        label.text = text;
        label.raycastTarget = false;
        return label;
    }

    // A persistent listener as a scene sets one: with a static argument, or passing the event's own value.
    public static void Wire(UnityEventBase e, Object target, string method, object argument = null)
    {
        if (argument == null)
        {
            e.AddPersistentListener(target, method);
        }
        else
        {
            e.AddPersistentListener(target, method, argument);
        }
    }

    // A button (image and label); the label is a TextMeshPro text when tmp is set.
    public static Button Button(string name, Transform parent, float x, float y, float w, float h, string label, Object target = null, string method = null, object argument = null, bool tmp = false)
    {
        var rt = Ui(name, parent, x, y, w, h, typeof(Image), typeof(Button));
        rt.GetComponent<Image>().color = Control;
        if (tmp)
        {
            Tmp("Text", rt, 0f, 0f, w, h, label);
        }
        else
        {
            Text("Text", rt, 0f, 0f, w, h, label);
        }
        var button = rt.GetComponent<Button>();
        button.targetGraphic = rt.GetComponent<Image>();
        if (target != null)
        {
            Wire(button.onClick, target, method, argument);
        }
        return button;
    }

    // A toggle: background image over its whole rect, a check mark at its left, a label beside it.
    public static Toggle Toggle(string name, Transform parent, float x, float y, float w, float h, string label, bool isOn, Object target = null, string method = null, object argument = null)
    {
        var rt = Ui(name, parent, x, y, w, h, typeof(Image), typeof(Toggle));
        rt.GetComponent<Image>().color = Control;
        var toggle = rt.GetComponent<Toggle>();
        toggle.targetGraphic = rt.GetComponent<Image>();
        toggle.graphic = Image("Checkmark", rt, -w / 2f + h / 2f, 0f, h * 0.7f, h * 0.7f, Color.black);
        toggle.graphic.raycastTarget = false;
        if (label != null)
        {
            Text("Label", rt, h / 2f, 0f, w - h, h, label);
        }
        toggle.isOn = isOn;
        if (target != null)
        {
            Wire(toggle.onValueChanged, target, method, argument);
        }
        return toggle;
    }

    // A horizontal slider from min (left end) to max (right end).
    public static Slider Slider(string name, Transform parent, float x, float y, float w, float h, float min, float max, float value, Object target = null, string method = null, object argument = null)
    {
        var rt = Ui(name, parent, x, y, w, h, typeof(Image), typeof(Slider));
        rt.GetComponent<Image>().color = Control;
        var slider = rt.GetComponent<Slider>();
        slider.targetGraphic = rt.GetComponent<Image>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
        if (target != null)
        {
            Wire(slider.onValueChanged, target, method, argument);
        }
        return slider;
    }

    // A slider with its value label (SliderWithValue) to its right.
    public static Slider LabelledSlider(string name, Transform parent, float x, float y, float w, float h, float min, float max, float value, string unit, byte decimals, Object target, string method)
    {
        var slider = Slider(name, parent, x, y, w, h, min, max, value, target, method);
        var label = slider.gameObject.AddComponent<SliderWithValue>();
        label.slider = slider;
        label.numberLabel = Text(name + "Value", parent, x + w / 2f + 70f, y, 130f, h, "");
        label.unit = unit;
        label.decimals = decimals;
        return slider;
    }

    // A dropdown with its caption and the template its list is made from: Viewport/Content/Item (child 0) and a
    // Scrollbar (child 1), as Unity's default dropdown has.
    public static Dropdown Dropdown(string name, Transform parent, float x, float y, float w, float h, int visibleItems)
    {
        var rt = Ui(name, parent, x, y, w, h, typeof(Image), typeof(Dropdown));
        rt.GetComponent<Image>().color = Control;
        var dropdown = rt.GetComponent<Dropdown>();
        dropdown.targetGraphic = rt.GetComponent<Image>();
        dropdown.captionText = Text("Label", rt, 0f, 0f, w - 20f, h, "");

        // The list is in front of the controls it covers, its items in front of its background.
        float listHeight = h * visibleItems;
        var template = Image("Template", rt, 0f, -h / 2f - listHeight / 2f, w, listHeight, Panel).rectTransform;
        template.localPosition += new Vector3(0f, 0f, -4f);
        var viewport = Ui("Viewport", template, -10f, 0f, w - 20f, listHeight);
        var content = Ui("Content", viewport, 0f, 0f, w - 20f, listHeight);
        content.localPosition = new Vector3(0f, 0f, -2f);
        var item = Toggle("Item", content, 0f, listHeight / 2f - h / 2f, w - 20f, h, "", false);
        item.transform.Find("Label").name = "Item Label";
        item.graphic.name = "Item Checkmark";
        var scrollbar = Ui("Scrollbar", template, w / 2f - 10f, 0f, 20f, listHeight, typeof(Image), typeof(Scrollbar));
        scrollbar.localPosition = new Vector3(w / 2f - 10f, 0f, -2f);
        scrollbar.GetComponent<Image>().color = Control;
        dropdown.template = template;
        template.gameObject.SetActive(false);
        return dropdown;
    }

    public static InputField InputField(string name, Transform parent, float x, float y, float w, float h, Object target, string method)
    {
        var rt = Ui(name, parent, x, y, w, h, typeof(Image), typeof(InputField));
        rt.GetComponent<Image>().color = Color.white;
        Text("Text", rt, 0f, 0f, w - 10f, h, "");
        var field = rt.GetComponent<InputField>();
        field.targetGraphic = rt.GetComponent<Image>();
        Wire(field.onValueChanged, target, method);
        return field;
    }

    // --- blank art ---

    public static Sprite Sprite(string name)
    {
        var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        var sprite = UnityEngine.Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    public static Material Material(string name)
    {
        return new Material(name);
    }

    public static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 4410, 1, 44100, false);
    }

    // A small quad of the given size facing -z (so it is seen from the front as UI is).
    public static Mesh Quad(float size)
    {
        float s = size / 2f;
        return new Mesh
        {
            vertices = new[] { new Vector3(-s, -s, 0f), new Vector3(-s, s, 0f), new Vector3(s, s, 0f), new Vector3(s, -s, 0f) },
            normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back },
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };
    }

    // An object drawn with a blank mesh and its own material.
    public static GameObject Shape(string name, Transform parent, Vector3 localPosition, Mesh mesh, Material material)
    {
        var go = Go(name, parent, localPosition, typeof(MeshFilter), typeof(MeshRenderer));
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        go.GetComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }

    // A blank model section: the mesh sits `depth` levels below the section's object (depth 1: a direct child),
    // as the combined sections of the detector model expect.
    public static GameObject Section(string name, Transform parent, string materialName, int depth = 1, int meshes = 1)
    {
        var section = Go(name, parent);
        SectionMeshes(section.transform, materialName, depth, meshes);
        return section;
    }

    public static void SectionMeshes(Transform under, string materialName, int depth, int meshes)
    {
        var material = Material(materialName);
        for (int m = 0; m < meshes; m++)
        {
            Transform level = under;
            for (int d = 1; d < depth; d++)
            {
                level = Go("Level" + d, level).transform;
            }
            Shape("Mesh" + m, level, new Vector3(0.05f * m, 0f, 0f), Quad(0.1f), material);
        }
    }
}

// Lays out the shown items of a list in columns, as the layout group of a scroll view's content does in a scene.
public class ListLayout : MonoBehaviour
{
    public Vector2 cell = new Vector2(250f, 34f);
    public int rows = 10;

    void LateUpdate()
    {
        int i = 0;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                child.localPosition = new Vector3((i / rows) * cell.x, -(i % rows) * cell.y, 0f);
                i++;
            }
        }
    }
}
