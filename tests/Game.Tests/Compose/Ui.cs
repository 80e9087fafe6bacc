using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Plain pieces a scene or prefab holds: named objects under a parent carrying one component (text, image, animator...).
public static class Ui {
    public static GameObject Go(string name, Transform parent = null, bool active = true) {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }
    public static T Add<T>(string name, Transform parent = null) where T : Component => Go(name, parent).AddComponent<T>();
    public static TextMeshProUGUI Text(string name, Transform parent) => Add<TextMeshProUGUI>(name, parent);
    public static Image Image(string name, Transform parent) => Add<Image>(name, parent);
    public static T[] Many<T>(string name, Transform parent, int count) where T : Component =>
        Enumerable.Range(0, count).Select(i => Add<T>(name + i, parent)).ToArray();
    public static Sprite Sprite(string name) => Resources.Load<Sprite>("Art/" + name);
}
